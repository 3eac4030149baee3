/*
 * Shows one peep speech bubble at a time. Peeps send PeepSaysSomething with a speech type. When no
 * cooldown is running, a random statement from the matching list is shown above the speaker for
 * bubbleDuration, and a cooldown of minTimeBetweenSpeech starts, which FixedUpdate ticks down. If
 * the current speaker despawns, the bubble is cleared and hidden.
 */
using UnityEngine;

public class PeepManager : MonoBehaviour {
	
	public enum SpeechTypes
	{
		None,
		AboutHorse,
		Militant,
		Priestly
	}

	public float minTimeBetweenSpeech = 7.0f;
	public float bubbleDuration = 6.0f;

	public SpeechList peepAboutHorse;
	public SpeechList peepMilitant;
	public SpeechList peepPriestly;

	public SpeechBubble bubbleForSpeech;

	/// <summary>
	/// Non-null during the cooldown after an accepted speech; requests that arrive then are
	/// dropped, not queued.
	/// </summary>
	private Timer timerSpeechAllowed = null;

	private Peep lastSpeaker = null;
	
	void OnEnable()
	{
		Messenger<Peep, SpeechTypes>.AddListener(gameObject, MsgKeys.PeepSaysSomething, OnPeepSaysSomething);
		Messenger<Peep>.AddListener(gameObject, MsgKeys.PeepDespawned, OnPeepDespawned);
	}
	
	void OnDisable()
	{
		Messenger<Peep, SpeechTypes>.RemoveListener(gameObject, MsgKeys.PeepSaysSomething, OnPeepSaysSomething);
		Messenger<Peep>.RemoveListener(gameObject, MsgKeys.PeepDespawned, OnPeepDespawned);
	}

	void FixedUpdate()
	{
		UpdateSpeechAllowedTimer();
	}

	void OnPeepSaysSomething(ref Peep speaker, ref SpeechTypes typeOfSpeech)
	{
		// With the default 7-second cooldown, a request 5 seconds after the last accepted one is
		// ignored. An unassigned list leaves speech null, which is still passed to the bubble and
		// still starts the cooldown.
		if (null != speaker && null == timerSpeechAllowed && typeOfSpeech != SpeechTypes.None)
		{
			string speech = null;
			
			switch(typeOfSpeech)
			{
				case SpeechTypes.AboutHorse:
				if (null != peepAboutHorse)
				{
					speech = peepAboutHorse.getRandomStatement();
				}
				break;
				case SpeechTypes.Militant:
				if (null != peepMilitant)
				{
					speech = peepMilitant.getRandomStatement();
				}
				break;
				case SpeechTypes.Priestly:
				if (null != peepPriestly)
				{
					speech = peepPriestly.getRandomStatement();
				}
				break;
			}

			lastSpeaker = speaker;

			bubbleForSpeech.SetSpeaker(speaker.transform);
			bubbleForSpeech.SetQuote(speech);
			bubbleForSpeech.ShowBubble(bubbleDuration);

			timerSpeechAllowed = new Timer(minTimeBetweenSpeech);
		}
	}

	void OnPeepDespawned(ref Peep despawnedPeep)
	{
		// Only the despawn of the current speaker clears and hides the bubble; other despawns
		// leave it alone, and the cooldown keeps running either way.
		if (null != lastSpeaker && despawnedPeep == lastSpeaker)
		{
			lastSpeaker = null;
			bubbleForSpeech.SetSpeaker(null);
			bubbleForSpeech.SetQuote(null);
			bubbleForSpeech.HideBubble(true);
		}
	}

	private void UpdateSpeechAllowedTimer()
	{
		if (null != timerSpeechAllowed)
		{
			timerSpeechAllowed.Update(Time.deltaTime);
			
			if (timerSpeechAllowed.GetIsElapsed())
			{
				timerSpeechAllowed = null;
			}
		}
	}
}
