using UnityEngine;

/// <summary>
/// Reports scores and achievements to the platform's social service.
/// </summary>
public class SocialManager : MonoBehaviour
{
	public static SocialManager instance;

	void Awake()
	{
		instance = this;
	}

	public void recordScore(string leaderboardKey, int score)
	{
		Social.ReportScore(score, leaderboardKey, OnReported);
	}

	/// <summary>
	/// Progress is a percentage; 100 unlocks the achievement.
	/// </summary>
	public void recordAchievement(string achievementKey, float progress)
	{
		Social.ReportProgress(achievementKey, progress, OnReported);
	}

	/// <summary>
	/// Adds the steps to the achievement's count, kept in PlayerPrefs under its id, and reports the new
	/// count.
	/// </summary>
	public void incrementAchievement(string achievementKey, int steps)
	{
		int count = PlayerPrefs.GetInt(achievementKey, 0) + steps;
		PlayerPrefs.SetInt(achievementKey, count);
		Social.ReportProgress(achievementKey, count, OnReported);
	}

	void OnReported(bool success)
	{
		if (!success)
		{
			Debug.LogWarning("SocialManager: report failed");
		}
	}
}
