using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Messenger for events without arguments; same flow as the generic versions in Messenger.cs.
/// </summary>
public static class Messenger
{
	// Single Listener
	public static void AddListener( GameObject GameObject, string EventName, Callback Handler )
	{
		MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static void RemoveListener( GameObject GameObject, string EventName, Callback Handler )
	{
		MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	// Broadcast to GameObject and all its children
	public static bool Broadcast( GameObject GameObject, string EventName )
	{
		bool broadcastSent = false;
		KeyValuePair<GameObject, int> gameObjectEventHash = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

		Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(gameObjectEventHash, out del))
		{
			Callback Callback = del as Callback;
			if (Callback != null)
			{
				Callback();
				broadcastSent = true;
			}
			else
				throw new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", gameObjectEventHash.Value));
		}

		foreach( Transform child in GameObject.transform )
			Broadcast(child.gameObject, EventName);

		return broadcastSent;
	}

	// broadcast to all with given event name
	public static bool BroadcastToAllListeners( string EventName )
	{
		ArrayList sendToList = null;

		MessengerInternal.OnBroadcastToAll(EventName, ref sendToList);

		if (sendToList == null)
			return false;

		foreach( Callback Callback in sendToList )
		{
			Callback();
		}

		return true;
	}
}

/// <summary>
/// The registry shared by every Messenger: one delegate per (GameObject, hash of the event name).
/// </summary>
public static class MessengerInternal
{
	public static Dictionary<KeyValuePair<GameObject, int>, Delegate> s_EventRegistry = new Dictionary<KeyValuePair<GameObject, int>, Delegate>();

	public static void OnListenerAdding( KeyValuePair<GameObject, int> GameObjectEventHash, Delegate Listener )
	{
		// Several listeners on one object and name (e.g. Peep and Spawnable on SetSpawnNode) are
		// combined into one delegate; combining different signatures throws.
		Delegate del;
		if (s_EventRegistry.TryGetValue(GameObjectEventHash, out del))
			s_EventRegistry[GameObjectEventHash] = Delegate.Combine(del, Listener);
		else
			s_EventRegistry.Add(GameObjectEventHash, Listener);
	}

	public static void OnListenerRemoving( KeyValuePair<GameObject, int> GameObjectEventHash, Delegate Listener )
	{
		Delegate del;
		if (s_EventRegistry.TryGetValue(GameObjectEventHash, out del))
		{
			del = Delegate.Remove(del, Listener);
			if (del == null)
				s_EventRegistry.Remove(GameObjectEventHash);
			else
				s_EventRegistry[GameObjectEventHash] = del;
		}
	}

	/// <summary>
	/// Collects the listeners of that name on every object into a new list, so listeners may add or
	/// remove listeners while the broadcast runs. The list stays null when there is none.
	/// </summary>
	public static void OnBroadcastToAll( string EventName, ref ArrayList SendToList )
	{
		int eventHash = EventName.GetHashCode();

		foreach( KeyValuePair<KeyValuePair<GameObject, int>, Delegate> entry in s_EventRegistry )
		{
			if (entry.Key.Value == eventHash)
			{
				if (SendToList == null)
					SendToList = new ArrayList();
				SendToList.Add(entry.Value);
			}
		}
	}
}
