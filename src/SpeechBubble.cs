using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A quote shown over its speaker; when its time is up the text fades out and the bubble hides itself.
/// </summary>
public class SpeechBubble : MonoBehaviour {
	public Text textQuote;
	public Vector3 offsetFromSpeaker = new Vector3(0f, 3f, 0f);
	public float timeToFade = 0.5f;

	private Transform speaker;
	private Timer timerHide;
	private bool isFading = false;


	//********************************* RUNTIME METHODS ***********************
	void Update() {
		if (null != speaker) {
			transform.position = speaker.position + offsetFromSpeaker;
		}

		if (null != timerHide) {
			timerHide.Update(Time.deltaTime);
			if (timerHide.GetIsElapsed()) {
				// The first timer ends the showing and starts the fade; the second ends the fade.
				HideBubble(isFading);
			}
		}
	}


	public void SetSpeaker(Transform newSpeaker) {
		speaker = newSpeaker;
	}


	public void SetQuote(string quote) {
		if (null != textQuote) {
			textQuote.text = quote;
		}
	}


	public void ShowBubble(float duration) {
		gameObject.SetActive(true);
		if (null != textQuote) {
			textQuote.CrossFadeAlpha(1f, 0f, false);
		}
		isFading = false;
		timerHide = new Timer(duration);
	}


	public void HideBubble(bool immediately) {
		if (immediately) {
			timerHide = null;
			gameObject.SetActive(false);
		} else {
			isFading = true;
			timerHide = new Timer(timeToFade);
			if (null != textQuote) {
				textQuote.CrossFadeAlpha(0f, timeToFade, false);
			}
		}
	}
}
