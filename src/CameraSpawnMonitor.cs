/*
 * Restarts the spawn notification tween from its beginning each time this object receives
 * StartGamePhase1, doing nothing if no tween is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSpawnMonitor : MonoBehaviour
{
	public UnityEngine.UI.TweenClearColor tweenSpawnNotification;
	
	
	void OnEnable() {
		Messenger.AddListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);
	}
	
	void OnDisable() {
		Messenger.RemoveListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);
	}
	
	void OnStartGamePhase1() {
		if(null != tweenSpawnNotification) {
			tweenSpawnNotification.ResetToBeginning();
			tweenSpawnNotification.Play();
		}
	}
}
