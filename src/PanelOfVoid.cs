/*
 * Eases a slider toward the void power fraction reported by GameManager, at rateOfChangePerSecond
 * in either direction. On the first frame of each change it plays a gain or loss effect at the
 * right edge of the slider's fill. An EndGame message empties the bar at once, and the touch
 * handlers show or hide a help tip.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelOfVoid : MonoBehaviour
{
	public Slider progressBarOfVoid;
	public RectTransform progressBarOfVoidFill;
	public RectTransform rectHelpTip;
	public BasicEffect FXVoidGained;
	public BasicEffect FXVoidLost;

	/// <summary>
	/// Slider units per second; at 0.3, closing a gap of 0.6 takes 2 seconds.
	/// </summary>
	public float rateOfChangePerSecond = 0.3f;
	private float currentDisplayValue = 0;
	private bool displayWasChangingLastFrame = false;

	private void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.EndGame, OnEndGame);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.EndGame, OnEndGame);
	}

	private void Update()
	{
		if (null == progressBarOfVoid)
			return;

		float lastDisplayValue = currentDisplayValue;
		float desiredDisplayValue = GameManager.instance.GetVoidPowerAsPercentOfMax();

		if (currentDisplayValue != desiredDisplayValue)
		{
			float modifier = (currentDisplayValue > desiredDisplayValue) ? -1.0f : 1.0f;
			// The clamp below stops the step at the target, so the value settles exactly on it and
			// the change ends instead of overshooting.
			currentDisplayValue += rateOfChangePerSecond * Time.deltaTime * modifier;

			// Clamp value differently depending upon direction
			if (lastDisplayValue > desiredDisplayValue)
				currentDisplayValue = Mathf.Clamp(currentDisplayValue, desiredDisplayValue, lastDisplayValue);
			else
				currentDisplayValue = Mathf.Clamp(currentDisplayValue, 0f, desiredDisplayValue);

			progressBarOfVoid.value = currentDisplayValue;

			if (!displayWasChangingLastFrame)
			{
				if (modifier > 0)
				{
					if (null != FXVoidGained)
						BasicEffect.PlayEffect(gameObject, FXVoidGained, true, GetFXPosition());
				}
				else
				{
					if (null != FXVoidLost)
						BasicEffect.PlayEffect(gameObject, FXVoidLost, true, GetFXPosition());
				}
			}

			displayWasChangingLastFrame = true;
		}
		else
		{
			displayWasChangingLastFrame = false;
		}
	}

	public void OnTouchStart_Help()
	{
		if (null != rectHelpTip)
			rectHelpTip.gameObject.SetActive(true);
	}

	public void OnTouchUp_Help()
	{
		if (null != rectHelpTip)
			rectHelpTip.gameObject.SetActive(false);
	}

	private void OnEndGame()
	{
		// The bar jumps straight to 0 with no effect, so the next Update eases from empty rather
		// than from the old value.
		currentDisplayValue = 0;
		progressBarOfVoid.value = currentDisplayValue;
	}

	private Vector3 GetFXPosition()
	{
		Vector3 result;

		// Used when playing FX
		Vector3[] myCorners = new Vector3[4];
		progressBarOfVoidFill.GetWorldCorners(myCorners);

		// Index 2 of GetWorldCorners is the top-right corner, putting the effect at the fill's
		// right end and 1 unit lower on z.
		result.x = myCorners[2].x;
		result.y = progressBarOfVoidFill.transform.position.y;
		result.z = progressBarOfVoidFill.transform.position.z - 1;

		return result;
	}
}
