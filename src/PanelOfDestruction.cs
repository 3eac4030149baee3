/*
 * Counts a dollar readout up toward the destruction score held by DataManager, and shows landmark,
 * threat-level and police-upgrade messages one at a time. Update moves the shown value toward the
 * score at a fixed rate and plays an effect only on the frame the counting starts. Each message
 * handler queues its text and shows it at once only when nothing is on screen.
 * OnNotificationComplete hides the current message and brings up the next queued one. The queue is
 * created only by Reset, which runs through OnStartGame or OnRestart, so messages that arrive
 * before either call are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelOfDestruction : MonoBehaviour
{
	public Text textDollarAmount;
	public RectTransform rectHelpTip;
	public BasicEffect FXDestructionCaused;
	
	/// <summary>
	/// Units of display value per second, so at 30 and 60 frames per second the readout rises by
	/// 0.5 each frame.
	/// </summary>
	public float rateOfChangePerSecond = 30.0f;

	public Text textNotification;
	public TweenMain[] tweensNotification;
	public RectTransform rectNotification;

	private float currentDisplayValue = 0;
	/// <summary>
	/// True while the readout is counting, so the effect fires once per burst of counting rather
	/// than every frame.
	/// </summary>
	private bool displayWasChangingLastFrame = false;
	private Queue<string> queueNotifications;
	private bool isNotificationPlaying = false;

	private void OnEnable()
	{
		Messenger<string>.AddListener(gameObject, MsgKeys.LandmarkDestroyed, OnLandmarkDestroyed);
		Messenger<string>.AddListener(gameObject, MsgKeys.ThreatLevelChanged, OnThreatLevelChanged);
		Messenger.AddListener(gameObject, MsgKeys.PoliceUpgraded, OnPoliceUpgraded);
	}

	private void OnDisable()
	{
		Messenger<string>.RemoveListener(gameObject, MsgKeys.LandmarkDestroyed, OnLandmarkDestroyed);
		Messenger<string>.RemoveListener(gameObject, MsgKeys.ThreatLevelChanged, OnThreatLevelChanged);
		Messenger.RemoveListener(gameObject, MsgKeys.PoliceUpgraded, OnPoliceUpgraded);
	}

	private void Update()
	{
		if (null == textDollarAmount)
			return;

		// The readout only rises; if the score falls below it, the value stays where it is until
		// Reset sets it back to 0.
		if (currentDisplayValue < DataManager.instance.getScoreDestruction())
		{
			currentDisplayValue += rateOfChangePerSecond * Time.deltaTime;
			// Stops the count from overshooting the score: a display of 99.8 plus a step of 0.5
			// gives 100.3, which is clamped to a score of 100.
			currentDisplayValue = Mathf.Clamp(currentDisplayValue, 0, DataManager.instance.getScoreDestruction());
			UpdateTextDollarAmount();

			if (!displayWasChangingLastFrame && null != FXDestructionCaused)
			{
				BasicEffect.PlayEffect(gameObject, FXDestructionCaused, FXDestructionCaused.m_PlayAtPosition);
			}
			displayWasChangingLastFrame = true;
		}
		else
		{
			displayWasChangingLastFrame = false;
		}
	}

	public void OnStartGame()
	{
		Reset();
	}

	public void OnRestart()
	{
		Reset();
	}

	private void OnLandmarkDestroyed(ref string LandmarkName)
	{
		QueueNotification(LandmarkName + " Destroyed!");
		if (!isNotificationPlaying)
			ShowNextNotification();
	}

	private void OnThreatLevelChanged(ref string ThreatLevel)
	{
		QueueNotification("Threat Level: " + ThreatLevel + "!");
		if (!isNotificationPlaying)
			ShowNextNotification();
	}

	private void OnPoliceUpgraded()
	{
		QueueNotification("Police forces have upgraded!");
		if (!isNotificationPlaying)
			ShowNextNotification();
	}

	/// <summary>
	/// isNotificationPlaying stays false during the 0.25 s gap, so a message arriving in that gap
	/// is shown at once, and the delayed call then shows the next queued message, if any.
	/// </summary>
	public void OnNotificationComplete()
	{
		isNotificationPlaying = false;
		if (null != textNotification)
			textNotification.gameObject.SetActive(false);
		if (null != rectNotification)
			rectNotification.gameObject.SetActive(false);

		if (ArePendingNotifications())
			Invoke("ShowNextNotification", 0.25f);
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

	private void QueueNotification(string notification)
	{
		if (null == queueNotifications)
			return;

		queueNotifications.Enqueue(notification);
	}

	private bool ArePendingNotifications()
	{
		if (null != queueNotifications && queueNotifications.Count > 0)
			return true;
		return false;
	}

	private void ShowNextNotification()
	{
		if (null == queueNotifications || queueNotifications.Count <= 0)
			return;

		// A null entry is dequeued and dropped without showing anything, and isNotificationPlaying
		// stays false.
		string newNotification = queueNotifications.Dequeue();
		if (null == newNotification)
			return;

		if (null != textNotification)
		{
			textNotification.text = newNotification;
			textNotification.gameObject.SetActive(true);

			if (null != rectNotification)
				rectNotification.gameObject.SetActive(true);
		
			if (null != tweensNotification)
			{
				foreach (TweenMain tween in tweensNotification)
				{
					tween.ResetToBeginning();
					tween.Play();
				}
			}

			// Set only when textNotification exists; without it, each message is dequeued and
			// discarded and nothing waits for completion.
			isNotificationPlaying = true;
		}
	}

	private void UpdateTextDollarAmount()
	{
		if (null != textDollarAmount)
			textDollarAmount.text = "$" + currentDisplayValue.ToString("N0");
	}

	private void Reset()
	{
		currentDisplayValue = 0;
		UpdateTextDollarAmount();

		// Create a queue for pending destruction event notifications
		queueNotifications = new Queue<string>();
	}
}
