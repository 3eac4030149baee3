public enum GameGenre
{
	Topdown
}

/// <summary>
/// Normal is a round lost by running out of evil; Quit is a round left from the pause menu.
/// </summary>
public enum GameOverType
{
	Normal,
	Quit
}

public enum GUIState
{
	MainMenu,
	EndGame
}

/// <summary>
/// The four types index DataManager's level table (0 to 3); None is what PowerUpManager reports when no
/// power-up is active.
/// </summary>
public enum PowerUpTypes
{
	DoubleSouls,
	SoulMagnet,
	Invincibility,
	SpeedBoost,
	None
}

/// <summary>
/// Indexes StaticData's missions.
/// </summary>
public enum MissionType
{
	Destruction,
	Souls,
	Void
}
