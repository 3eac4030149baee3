/*
 * Drives the end-of-game panel. On activation it hides the detail, soul, void and button groups,
 * fills the score texts from DataManager, re-enables the Twitter button and restarts the panel
 * tweens. The restart click swaps the restart button for the restarting text, and deactivation
 * swaps them back. A Twitter login failure message disables the Twitter button until the panel is
 * activated again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PanelEndGame : MonoBehaviour {
	
	public Button buttonRestart;
	public Text textDistance;
	public Text textRestarting;
	public Text textDestructionValue;
	public Text textSoulsValue;
	public Text textAreaVoidedValue;
	public TweenMain[] tweens;

	/// <summary>
	/// Groups of objects shown or hidden together through the matching Show methods, which skip
	/// null entries.
	/// </summary>
	public GameObject[] destructionObjects;
	public GameObject[] soulObjects;
	public GameObject[] voidObjects;
	public GameObject[] buttonObjects;

	//twitter
	public Button buttonTwitter;


	//********************************* RUNTIME METHODS ***********************
	public void OnEnable() {
		Messenger.AddListener(gameObject, MsgKeys.TwitterLoginFailed, OnTwitterLoginFailed);
	}
	

	public void OnDisable() {
		Messenger.RemoveListener(gameObject, MsgKeys.TwitterLoginFailed, OnTwitterLoginFailed);
	}
	

	public void OnPanelActivating() {
		ShowButtonObjects(false);
		ShowDestructionObjects(false);
		ShowSoulObjects(false);
		ShowVoidObjects(false);

		if (null != textRestarting) {
			textRestarting.gameObject.SetActive(false);
		}

		if (null != textDistance) {
			// "N1" keeps one decimal, e.g. 12.345 becomes 12.3; the group and decimal separators
			// follow the current culture.
			textDistance.text = "TROTTED FOR " + DataManager.instance.getDistanceTraveledInKilometers().ToString("N1") + "km OF TERROR!";
		}

		if (null != textDestructionValue) {
			// "N0" rounds to a whole number with group separators, e.g. 1234567 shows as 1,234,567
			// under an English culture.
			textDestructionValue.text = "$" + DataManager.instance.getScoreDestruction().ToString("N0");
		}

		if (null != textSoulsValue) {
			textSoulsValue.text = DataManager.instance.getScoreSouls().ToString("N0");
		}

		if ( null != textAreaVoidedValue ) {
			textAreaVoidedValue.text = DataManager.instance.getScoreAreaVoidedInAcres().ToString("N2") + " acres";
		}

		//enable Twitter button
		if ( null != buttonTwitter ) {
			// Re-enabled on every activation because OnTwitterLoginFailed disables it and nothing
			// else turns it back on.
			buttonTwitter.interactable = true;
		}

		//play the tweens
		if( null != tweens ) {
			foreach( TweenMain tween in tweens ) {
				if( null != tween ) {
					// Resetting before Play makes each tween start from its beginning on every
					// activation, not from where it stopped last time.
					tween.ResetToBeginning();
					tween.Play();
				}
			}
		}
	}

	public void OnPanelFinishedDeactivating() {
		if (null != buttonRestart) {
			buttonRestart.gameObject.SetActive(true);
		}

		if (null != textRestarting) {
			textRestarting.gameObject.SetActive(false);
		}
	}

	public void OnRestartClick() {
		if (null != buttonRestart) {
			buttonRestart.gameObject.SetActive(false);
		}

		if (null != textRestarting) {
			textRestarting.gameObject.SetActive(true);
		}
	}



	void OnTwitterLoginFailed() {
		if ( null != buttonTwitter ) {
			buttonTwitter.interactable = false;
		}
	}


	public void ShowDestructionObjects(bool show) {
		if( null != destructionObjects ) {
			foreach( GameObject tempObject in destructionObjects ) {
				if( null != tempObject ) {
					tempObject.SetActive(show);
				}
			}
		}
	}


	public void ShowSoulObjects(bool show) {
		if( null != soulObjects ) {
			foreach( GameObject tempObject in soulObjects ) {
				if( null != tempObject ) {
					tempObject.SetActive(show);
				}
			}
		}
	}

	public void ShowVoidObjects(bool show) {
		if( null != voidObjects ) {
			foreach( GameObject tempObject in voidObjects ) {
				if( null != tempObject ) {
					tempObject.SetActive(show);
				}
			}
		}
	}


	/// <summary>
	/// Unlike the other Show methods, showing also replays the tweens found under each object,
	/// right after activating it so the tweens run from their start.
	/// </summary>
	public void ShowButtonObjects(bool show) {
		if( null != buttonObjects ) {
			foreach( GameObject tempObject in buttonObjects ) {
				if( null != tempObject ) {
					tempObject.SetActive(show);
					
					if( show ) {
						TweenMain[] tempTweens = tempObject.GetComponentsInChildren<TweenMain>();
						if( null != tempTweens ) {
							foreach( TweenMain tween in tempTweens ) {
								tween.ResetToBeginning();
								tween.Play();
							}
						}					
					}
				}
			}
		}
	}
}
