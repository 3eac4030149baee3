/// <summary>
/// Achievement ids SocialManager reports progress to.
/// </summary>
public static class AchievementKeys
{
	/// <summary>
	/// Each value is the id passed to SocialManager. incrementAchievement also uses it as the
	/// PlayerPrefs key for that achievement's running count, so changing a value reports under the
	/// new id and restarts its count from 0.
	/// </summary>
	public const string VOID_ON_THE_PLATTE = "achievement_void_on_the_platte";
	public const string HISTORY_REVISION = "achievement_history_revision";
	public const string PRANCERCISE = "achievement_prancercise";
	public const string LIVIN_ON_A_PRAYER = "achievement_livin_on_a_prayer";
	public const string LIVIN_ON_THE_EDGE = "achievement_livin_on_the_edge";
	public const string PAIR_O_BEARS = "achievement_pair_o_bears";
	public const string RESPECT_FOR_AUTHORITY = "achievement_respect_for_authority";
	public const string HOT_STREAK = "achievement_hot_streak";
	public const string GET_TO_THE_CHOPPER = "achievement_get_to_the_chopper";
	public const string SOUL_GLOW = "achievement_soul_glow";
	public const string PRECIOUS_MEMORIES = "achievement_precious_memories";
	public const string OH_THE_HUMANITY = "achievement_oh_the_humanity";
}
