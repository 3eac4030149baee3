/// <summary>
/// Shared event-name strings for the Messenger classes, each value equal to its field name.
/// Listeners and broadcasters are matched by the hash of the value, so both sides must use the same
/// value. A broadcast that reaches a listener of another signature throws. For example,
/// SpawnableDespawned goes to the spawner's object with two GameObject arguments. The fields are
/// public static but not readonly, so reassigning one at runtime separates existing listeners from
/// later broadcasts.
/// </summary>
public class MsgKeys
{
    // for all overlay windows
    public static string SetAudioMuted = "SetAudioMuted";
    public static string SetMusicMuted = "SetMusicMuted";
    public static string SetFullScreen = "SetFullScreen";
    public static string SetRenderQualityLevel = "SetRenderQualityLevel";
    public static string GetIsFullScreenAllowed = "GetIsFullScreenAllowed";
    public static string SetMusicVolumeScalar = "SetMusicVolumeScalar";

    // for inputContoller
    public static string TouchHold = "TouchHold";

    // twitter
    public static string FollowXYStaticUTPNow = "FollowXYStaticUTPNow";

    // spawning
    public static string SpawnableDespawned = "SpawnableDespawned";
    public static string SpawnedOriginalSpawnable = "SpawnedOriginalSpawnable";

    // finish
    public static string FXExpired = "FXExpired";
    public static string AudioSourceExpired = "AudioSourceExpired";
    public static string Started = "Started";
    public static string Finished = "Finished";

    // gameLogic
    public static string GamePaused = "GamePaused";
    public static string StartGamePhase1 = "StartGamePhase1";
    public static string StartGamePhase2 = "StartGamePhase2";
    public static string RestartGame = "RestartGame";
    /// <summary>
    /// Spawnable listens for this on its own GameObject with no arguments and despawns silently
    /// when it arrives.
    /// </summary>
    public static string EndGame = "EndGame";
    public static string StartPlayerControl = "StartPlayerControl";
    public static string QuitApp = "QuitApp";
    // sprite masks
    
    public static string SetSortOrder = "SetSortOrder";
    public static string MultiplyScale = "MultiplyScale";
    public static string SpriteMaskSpawned = "SpriteMaskSpawned";
    public static string AddSpriteMask = "AddSpriteMask";
    
    // anim path follower
    public static string WaypointReached = "WaypointReached";

    // ai
    public static string VisionSphereEntered = "VisionSphereEntered";

    // gui
    public static string ToggleTab = "ToggleTab";
    public static string AchievementProgress = "AchievementProgress";
    public static string Refresh = "Refresh";

    // twitter
    public static string TwitterLoginFailed = "TwitterLoginFailed";

    public static string OutOfEvilPower = "OutOfEvilPower";
    public static string BuildingCollapse = "BuildingCollapse";

    // citizens
    public static string SoulConsumed = "SoulConsumed";
    public static string SoulSaved = "SoulSaved";
    public static string SoulConsumeBonusIncremented = "SoulConsumeBonusIncremented";
    public static string SoulConsumeBonusReset = "SoulConsumeBonusReset";

    public static string VoidPowerExhausted = "VoidPowerExhausted";

    /// <summary>
    /// Broadcast with no arguments on a Spawnable's own GameObject each time it is taken from the
    /// pool.
    /// </summary>
    public static string Spawn = "Spawn";
    public static string DoSpawn = "DoSpawn";
    public static string DoCull = "DoCull";
	/// <summary>
	/// Carries a single SpawnNode by ref; Spawnable stores whatever node arrives, including null.
	/// </summary>
	public static string SetSpawnNode = "SetSpawnNode";
    public static string ApplyColor = "ApplyColor";
    public static string GetColor = "GetColor";

    public static string ScrapbookOpened = "ScrapbookOpened";

    public static string ThreatLevelChanged = "ThreatLevelChanged";
    public static string PoliceUpgraded = "PoliceUpgraded";

    public static string LandmarkDestroyed = "LandmarkDestroyed";
    public static string BuildingDestroyed = "BuildingDestroyed";
    /// <summary>
    /// Sent to all listeners under the name rather than to one object, with the damaged Spawnable
    /// as the only argument, after its hit points are lowered.
    /// </summary>
    public static string SpawnableDamaged = "SpawnableDamaged";
    public static string AttackDamage = "AttackDamage";
    public static string PlayerDamaged = "PlayerDamaged";
    public static string GetDamagePerSecond = "GetDamagePerSecond";

    public static string PoliceDied = "PoliceDied";
    public static string PriestDied = "PriestDied";

    public static string BearSpawned = "BearSpawned";
    public static string BearDespawned = "BearDespawned";
    public static string BearDied = "BearDied";
    public static string HelicopterSpawned = "HelicopterSpawned";
    public static string HelicopterDespawned = "HelicopterDespawned";
    public static string HelicopterDied = "HelicopterDied";
    public static string BlocksPlayer = "BlocksPlayer";
    public static string PeepSaysSomething = "PeepSaysSomething";
    public static string PeepDespawned = "PeepDespawned";
    public static string PriestAttack = "PriestAttack";
    public static string CityBlockVoided = "CityBlockVoided";
    public static string SetVoidState = "SetVoidState";
}
