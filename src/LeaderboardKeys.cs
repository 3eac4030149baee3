/// <summary>
/// Leaderboard ids SocialManager reports scores to.
/// </summary>
public static class LeaderboardKeys
{
	public const string DESTRUCTION = "leaderboard_destruction";
	public const string SOULS = "leaderboard_souls";
	public const string VOID = "leaderboard_void";
}
