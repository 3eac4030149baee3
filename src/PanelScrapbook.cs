using UnityEngine;
using UnityEngine.UI;

public class PanelScrapbook : MonoBehaviour
{
	/// <summary>
	/// Listeners on this object refresh their own entries when this is broadcast.
	/// </summary>
	public void UpdateEntries()
	{
		Messenger.Broadcast(gameObject, MsgKeys.Refresh);
	}
}
