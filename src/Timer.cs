using UnityEngine;

/// <summary>
/// Counts down a duration by the time its owner passes to Update.
/// </summary>
public class Timer
{
	private float duration;
	private float remaining;

	/// <summary>
	/// With startElapsed the timer reads as elapsed until it is Reset.
	/// </summary>
	public Timer(float duration, bool startElapsed = false)
	{
		this.duration = duration;
		remaining = startElapsed ? 0f : duration;
	}

	public void Update(float deltaTime)
	{
		remaining -= deltaTime;
	}

	public bool GetIsElapsed()
	{
		return remaining <= 0f;
	}

	/// <summary>
	/// 0 at the start, 1 once elapsed; a zero duration reads as 1.
	/// </summary>
	public float GetElapsedAsPercent()
	{
		if (duration <= 0f)
		{
			return 1f;
		}
		return Mathf.Clamp((duration - remaining) / duration, 0f, 1f);
	}

	public void Reset()
	{
		remaining = duration;
	}

	public void SetRemaining(float timeRemaining)
	{
		remaining = timeRemaining;
	}
}
