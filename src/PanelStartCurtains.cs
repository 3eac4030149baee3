/*
 * Drives every bar animator into its Open, Close or Idle state. When a Finished message arrives
 * while the curtains are opening, it closes this panel through GUIManager. If the play count is
 * zero or less at that point, it also pauses the game and opens the how-to-play screen.
 */
using UnityEngine;

public class PanelStartCurtains : MonoBehaviour
{
	public Animator[] barAnimators;

	/// <summary>
	/// Guards OnFinished, so Finished messages that arrive when the curtains are not opening leave
	/// the panel in place.
	/// </summary>
	private bool isOpening = false;

	private void OnEnable()
	{
		Messenger<GameObject>.AddListener(gameObject, MsgKeys.Finished, OnFinished);
	}

	private void OnDisable()
	{
		Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.Finished, OnFinished);
	}

	private void OnFinished(ref GameObject go)
	{
		if (!isOpening)
			return;
		
		// Curtains are open, close us
		GUIManager.instance.ClosePanel(gameObject);
		// Cleared here so a second Finished message from another bar does not close the panel or
		// pause the game again.
		isOpening = false;

		if (DataManager.instance.getPlayCount() <= 0)
		{
			GameManager.instance.PauseGame(true);
			GUIManager.instance.OnClickHowToPlay();
		}
	}

	public void OpenCurtains()
	{
		// With no animators, isOpening stays false, so OnFinished never closes the panel.
		if (null == barAnimators || barAnimators.Length <= 0)
			return;

		isOpening = true;
		for (int i = 0; i < barAnimators.Length; i++)
		{
			barAnimators[i].Play("Open");
		}
	}

	public void CloseCurtains()
	{
		if (null == barAnimators || barAnimators.Length <= 0)
			return;

		isOpening = false;
		for (int i = 0; i < barAnimators.Length; i++)
		{
			barAnimators[i].Play("Close");
		}
	}

	public void Reset()
	{
		if (null == barAnimators || barAnimators.Length <= 0)
			return;

		for (int i = 0; i < barAnimators.Length; i++)
		{
			barAnimators[i].Play("Idle");
		}
	}
}
