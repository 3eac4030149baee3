/*
 * Eases a slider toward the evil power fraction reported by GameManager, at rateOfChangePerSecond
 * in either direction. On the first frame of each change it plays a gain or loss effect at the
 * right edge of the slider's fill. The touch handlers show or hide a help tip.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelOfEvil : MonoBehaviour
{
	public Slider progressBarOfEvil;
	public RectTransform progressBarOfEvilFill;
	public RectTransform rectHelpTip;
	public BasicEffect FXEvilGained;
	public BasicEffect FXEvilLost;

	/// <summary>
	/// Slider units per second; at 0.3, closing a gap of 0.6 takes 2 seconds.
	/// </summary>
	public float rateOfChangePerSecond = 0.3f;
	private float currentDisplayValue = 0;
	private bool displayWasChangingLastFrame = false;

	private void Update()
	{
		if (null == progressBarOfEvil)
			return;

		float lastDisplayValue = currentDisplayValue;	
		float desiredDisplayValue = GameManager.instance.GetEvilPowerAsPercentOfMax();

		if (currentDisplayValue != desiredDisplayValue)
		{
			float modifier = (currentDisplayValue > desiredDisplayValue) ? -1.0f : 1.0f;
			// The clamp below stops the step at the target, e.g. rising from 0.495 toward 0.5 with
			// a step of 0.01 lands exactly on 0.5, so the inequality test ends the change and no
			// overshoot back and forth occurs.
			currentDisplayValue += rateOfChangePerSecond * Time.deltaTime * modifier;

			// Clamp value differently depending upon direction
			if (lastDisplayValue > desiredDisplayValue)
				currentDisplayValue = Mathf.Clamp(currentDisplayValue, desiredDisplayValue, lastDisplayValue);
			else
				currentDisplayValue = Mathf.Clamp(currentDisplayValue, 0f, desiredDisplayValue);

			progressBarOfEvil.value = currentDisplayValue;

			if (!displayWasChangingLastFrame)
			{
				if (modifier > 0)
				{
					if (null != FXEvilGained)
						BasicEffect.PlayEffect(gameObject, FXEvilGained, true, GetFXPosition());
				}
				else
				{
					if (null != FXEvilLost)
						BasicEffect.PlayEffect(gameObject, FXEvilLost, true, GetFXPosition());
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

	private Vector3 GetFXPosition()
	{
		Vector3 result;

		// Used when playing FX
		Vector3[] myCorners = new Vector3[4];
		progressBarOfEvilFill.GetWorldCorners(myCorners);

		// In GetWorldCorners order, index 2 is the top-right corner, so the effect sits at the
		// fill's right end, at its vertical centre and 1 unit lower on z.
		result.x = myCorners[2].x;
		result.y = progressBarOfEvilFill.transform.position.y;
		result.z = progressBarOfEvilFill.transform.position.z - 1;

		return result;
	}
}
