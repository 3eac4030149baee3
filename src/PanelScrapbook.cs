/*
 * Announces the scrapbook opening to all listeners when enabled, and UpdateEntries sends a Refresh
 * to this object's listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelScrapbook : MonoBehaviour
{
	void OnEnable()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.ScrapbookOpened);
	}

	public void UpdateEntries()
	{
		Messenger.Broadcast(gameObject, MsgKeys.Refresh);
	}
}
