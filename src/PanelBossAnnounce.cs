/*
 * Shows a boss announcement when a bear spawn message arrives. The graphics fade in within a tenth
 * of a second, then after timeUntilHideMessage seconds they fade out over timeToFadeMessage
 * seconds. The hide timer only advances while a boss is tracked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelBossAnnounce : MonoBehaviour {

	public Graphic[] objectsToFade;
	public float timeUntilHideMessage = 6f;
	public float timeToFadeMessage = 1f;
	Timer timerHideMessage;


	PeepGuard myBoss;


	//********************************* RUNTIME METHODS ***********************
	void OnEnable() {
		Messenger<PeepGuard>.AddListener(gameObject, MsgKeys.BearSpawned, OnBearSpawned);
	}


	void OnDisable() {
		Messenger<PeepGuard>.RemoveListener(gameObject, MsgKeys.BearSpawned, OnBearSpawned);
	}


	void OnBearSpawned(ref PeepGuard bear) {
		TrackBoss(bear);
	}


	void Update() {
		if (null != myBoss) {
			UpdateTimers();
		}
	}


	public void TrackBoss(PeepGuard bearToTrack) {
		// A null bear skips the fade-in and the timer but still clears myBoss, which stops Update
		// from advancing any running timer.
		if (null != bearToTrack) {
				if ( null != objectsToFade ) {
					foreach (Graphic graphicObject in objectsToFade ) {
					graphicObject.CrossFadeAlpha(1f, .1f, false);
				}
				timerHideMessage = new Timer(timeUntilHideMessage, false);
			}
		}
		myBoss = bearToTrack;
	}


	void UpdateTimers() {
		if (null != timerHideMessage) {
			timerHideMessage.Update(Time.deltaTime);
			if (timerHideMessage.GetIsElapsed()) {
				// Nulling the timer makes the fade-out start once per announcement instead of on
				// every later frame.
				timerHideMessage = null;
				if (objectsToFade != null) {
					foreach (Graphic graphicObject in objectsToFade) {
						graphicObject.CrossFadeAlpha(0f, timeToFadeMessage, false);
					} 
				}
			}
		}
	}


}
