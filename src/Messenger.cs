/*
 * Typed event dispatch for one to five by-reference arguments, keyed by a GameObject paired with
 * the hash of an event name. AddListener and RemoveListener hand each key and delegate to
 * MessengerInternal. Broadcast reads MessengerInternal's s_EventRegistry directly for one object
 * and then walks its children. BroadcastToAllListeners instead asks MessengerInternal for a list
 * of the delegates registered under the name. Arguments travel by ref, so a listener can change
 * them, and listeners that run later, including those on child objects, see the change. Listeners
 * and broadcasters of a name must use the same type parameters, or Broadcast throws.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public static class Messenger<Type1>
{
	// Single Listener
	public static void AddListener( GameObject GameObject, string EventName, Callback<Type1> Handler )
	{
		// The key pairs the object with EventName.GetHashCode(), so the registry stores the hash
		// rather than the string. A null EventName throws here, before anything is handed on.
		MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static void RemoveListener( GameObject GameObject, string EventName, Callback<Type1> Handler )
	{
		// Builds the same key that AddListener builds, so the object and name must be the ones
		// used when adding.
		MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1 )
	{
		// Defaults IgnoreChildren to false. The recursive call in the next method comes back
		// through this overload for each child, so the whole subtree is visited, not just the
		// direct children.
		return Broadcast(GameObject, EventName, ref Argument1, false);
	}

	// Broadcast to GameObject and (optionally) it's children
	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1, bool IgnoreChildren )
	{
        bool broadcastSent = false;
		// The key is built exactly as in AddListener, so only a listener added to this very object
		// under this name is found.
		KeyValuePair<GameObject, int> gameObjectEventHash = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

		Delegate del;
		// A missing key is not an error; the method simply moves on to the children.
		if (MessengerInternal.s_EventRegistry.TryGetValue(gameObjectEventHash, out del))
		{
			// The as cast yields null when the stored delegate has other type parameters, for
			// example a Callback<int> stored under a name that is broadcast through
			// Messenger<float>. That null leads to the exception below.
			Callback<Type1> Callback = del as Callback<Type1>;
            if (Callback != null)
            {
                // Argument1 is passed by ref, so a value the listener writes reaches the caller
                // and every child visited after this one.
                Callback(ref Argument1);
                broadcastSent = true;
            }
            else
                throw new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", gameObjectEventHash.Value));
		}

		// Broadcast this message to all children if we're supposed to.
		if (!IgnoreChildren)
			foreach( Transform child in GameObject.transform )
				Broadcast(child.gameObject, EventName, ref Argument1);
        
        // Reports only whether this object had a listener. The results of the child broadcasts are
        // discarded, so the return value says nothing about descendants.
        return broadcastSent;
	}

	// broadcast to all with given event name
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1)
	{
        bool broadcastSent = false;

		// Stays null unless OnBroadcastToAll fills it through the ref parameter; null is taken to
		// mean there are no listeners.
		ArrayList sendToList = null;

		MessengerInternal.OnBroadcastToAll(EventName, ref sendToList);

        // A non-null list returns true even when it is empty. The foreach casts each element to
        // Callback<Type1>, so an element of another delegate type throws InvalidCastException
        // partway through the loop.
        if (sendToList != null)
        {
            // Broadcast the message to all the listeners.
            foreach( Callback<Type1> Callback in sendToList )
            {
                Callback(ref Argument1);
            }

            broadcastSent = true;
        }
        
        return broadcastSent;
	}
}

public static class Messenger<Type1, Type2>
{
	// Single Listener
	public static void AddListener( GameObject GameObject, string EventName, Callback<Type1, Type2> Handler )
	{
		MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static void RemoveListener( GameObject GameObject, string EventName, Callback<Type1, Type2> Handler )
	{
		MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2 )
	{
		return Broadcast(GameObject, EventName, ref Argument1, ref Argument2, false);
	}

	/// <summary>
	/// Same flow as the one-argument version; both ref arguments are handed on unchanged to each
	/// child's broadcast.
	/// </summary>
	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, bool IgnoreChildren )
	{
        bool broadcastSent = false;
		KeyValuePair<GameObject, int> gameObjectEventHash = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

		Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(gameObjectEventHash, out del))
		{
			Callback<Type1, Type2> Callback = del as Callback<Type1, Type2>;
            if (Callback != null)
            {
                // Both arguments share storage with the caller, so a change made here is what the
                // children's listeners receive.
                Callback(ref Argument1, ref Argument2);
                broadcastSent = true;
            }
            else
                throw new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", gameObjectEventHash.Value));
		}

		// Broadcast this message to all children if we're supposed to.
		if (!IgnoreChildren)
			foreach( Transform child in GameObject.transform )
				Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2);
        
        // As with one argument, the return value covers only this object.
        return broadcastSent;
	}

	// broadcast to all with given event name
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2)
	{
        bool broadcastSent = false;

		ArrayList sendToList = null;

		MessengerInternal.OnBroadcastToAll(EventName, ref sendToList);
		
        if (sendToList != null)
        {
            // Broadcast the message to all the listeners.
            foreach( Callback<Type1, Type2> Callback in sendToList )
            {
                // Listeners run in list order, and each one sees any change the previous listener
                // made to either argument.
                Callback(ref Argument1, ref Argument2);
            }

            broadcastSent = true;
        }
        
        return broadcastSent;
	}
}

public static class Messenger<Type1, Type2, Type3>
{
	// Single Listener
	public static void AddListener( GameObject GameObject, string EventName, Callback<Type1, Type2, Type3> Handler )
	{
		MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static void RemoveListener( GameObject GameObject, string EventName, Callback<Type1, Type2, Type3> Handler )
	{
		MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	/// <summary>
	/// There is no IgnoreChildren overload from three arguments upward, so this always recurses
	/// through the entire subtree.
	/// </summary>
	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3)
	{
        bool broadcastSent = false;
		KeyValuePair<GameObject, int> gameObjectEventHash = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

		Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(gameObjectEventHash, out del))
		{
			Callback<Type1, Type2, Type3> Callback = del as Callback<Type1, Type2, Type3>;
            if (Callback != null)
            {
                Callback(ref Argument1, ref Argument2, ref Argument3);
                broadcastSent = true;
            }
            else
                throw new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", gameObjectEventHash.Value));
		}

		// Broadcast this message to all children.
		foreach( Transform child in GameObject.transform )
			Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2, ref Argument3);
        
        // True only when this object itself had a matching listener.
        return broadcastSent;
	}

	// broadcast to all with given event name
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3)
	{
        bool broadcastSent = false;

		ArrayList sendToList = null;

		MessengerInternal.OnBroadcastToAll(EventName, ref sendToList);

        if (sendToList != null)
        {
            // Broadcast the message to all the listeners.
            foreach( Callback<Type1, Type2, Type3> Callback in sendToList )
            {
                Callback(ref Argument1, ref Argument2, ref Argument3);
            }

            broadcastSent = true;
        }
        
        return broadcastSent;
	}
}

public static class Messenger<Type1, Type2, Type3, Type4>
{
	// Single Listener
	public static void AddListener( GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4> Handler )
	{
		MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static void RemoveListener( GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4> Handler )
	{
		MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	/// <summary>
	/// Same as the three-argument version: it always visits every descendant.
	/// </summary>
	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4 )
	{
        bool broadcastSent = false;
		KeyValuePair<GameObject, int> gameObjectEventHash = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

		Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(gameObjectEventHash, out del))
		{
			Callback<Type1, Type2, Type3, Type4> Callback = del as Callback<Type1, Type2, Type3, Type4>;
            if (Callback != null)
            {
                Callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4);
                broadcastSent = true;
            }
            else
                throw new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", gameObjectEventHash.Value));
		}

		// Broadcast this message to all children.
		foreach( Transform child in GameObject.transform )
			Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4);
        
        return broadcastSent;
	}

	// broadcast to all with given event name
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4)
	{
        bool broadcastSent = false;

		ArrayList sendToList = null;

		MessengerInternal.OnBroadcastToAll(EventName, ref sendToList);

        if (sendToList != null)
        {
            // Broadcast the message to all the listeners.
            foreach( Callback<Type1, Type2, Type3, Type4> Callback in sendToList )
            {
                Callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4);
            }

            broadcastSent = true;
        }
        
        return broadcastSent;
	}
}

public static class Messenger<Type1, Type2, Type3, Type4, Type5>
{
	// Single Listener
	public static void AddListener( GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4, Type5> Handler )
	{
		MessengerInternal.OnListenerAdding(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	public static void RemoveListener( GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4, Type5> Handler )
	{
		MessengerInternal.OnListenerRemoving(new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode()), Handler);
	}

	/// <summary>
	/// Same pattern with five ref arguments; children are always included.
	/// </summary>
	public static bool Broadcast( GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5  )
	{
        bool broadcastSent = false;
		KeyValuePair<GameObject, int> gameObjectEventHash = new KeyValuePair<GameObject, int>(GameObject, EventName.GetHashCode());

		Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(gameObjectEventHash, out del))
		{
			Callback<Type1, Type2, Type3, Type4, Type5> Callback = del as Callback<Type1, Type2, Type3, Type4, Type5>;
            if (Callback != null)
            {
                Callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5);
                broadcastSent = true;
            }
            else
                throw new Exception(string.Format("Broadcasting message {0} but listeners have a different signature than the broadcaster.", gameObjectEventHash.Value));
		}

		// Broadcast this message to all children.
		foreach( Transform child in GameObject.transform )
			Broadcast(child.gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5);
        
        return broadcastSent;
	}

	// broadcast to all with given event name
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5)
	{
        bool broadcastSent = false;

		ArrayList sendToList = null;

		MessengerInternal.OnBroadcastToAll(EventName, ref sendToList);

        // A null list returns false; a non-null list returns true, even if it is empty.
        if (sendToList != null)
        {
            // Broadcast the message to all the listeners.
            foreach( Callback<Type1, Type2, Type3, Type4, Type5> Callback in sendToList )
            {
                Callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5);
            }

            broadcastSent = true;
        }
        
        return broadcastSent;
	}
}
