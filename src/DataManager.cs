/*
 * Holds the current game's scores and the player's persistent data in PlayerPrefs. StartGamePhase1
 * zeroes the scores. BuildingCollapse adds property value and increments a per-landmark count
 * under "LMD_" plus landmarkName, which AchievementsManager also reads. EndGame saves and reports
 * any new highs to SocialManager, increments the play count, and sends analytics outside debug and
 * god modes. Other methods wrap StaticData for characters, power-ups and missions, with purchase
 * and upgrade state kept in PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class DataManager : MonoBehaviour 
{
	public static DataManager instance;

	/// <summary>
	/// Indexed by (int)PowerUpTypes and only allocated in Start, with 4 slots, so reads before
	/// Start fail.
	/// </summary>
	private int[] currentPowerupLevel;

	private float scoreDestruction;
	/// <summary>
	/// Counts landmarks destroyed for the first time ever since the scrapbook was last opened.
	/// </summary>
	public int newScrapbookEntries;
	private int scoreSouls;
	/// <summary>
	/// Kept in raw units; the conversions below treat one unit as 4 square meters.
	/// </summary>
	private float scoreAreaVoided;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		ResetScores();
		
		// Load player prefs and set defaults accordingly.
		currentPowerupLevel = new int[4];
		for(int iType = 0; iType < 4; ++iType)
		{
			currentPowerupLevel[iType] = PlayerPrefs.GetInt(string.Format("PowerUp{0}", iType), 0);

			// The debug override raises locked power-ups to level 1 only in memory; PlayerPrefs
			// keeps 0 until upgradePowerUp saves.
			if(currentPowerupLevel[iType] == 0
				&& DebugManager.instance.IsAllPowerupsEnabled() == true)
			{
				currentPowerupLevel[iType] = 1;
			}
		}

		// Marks character 0 as owned so the default selection of 0 is always valid.
		purchaseCharacter(0); // Always purchase character zero.
	}

	void OnEnable()
	{
		Messenger.AddListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);
		Messenger<Building>.AddListener(gameObject, MsgKeys.BuildingCollapse, OnBuildingCollapse);
		Messenger.AddListener(gameObject, MsgKeys.EndGame, OnEndGame);
		Messenger.AddListener(gameObject, MsgKeys.ScrapbookOpened, OnScrapbookOpened);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);
		Messenger<Building>.RemoveListener(gameObject, MsgKeys.BuildingCollapse, OnBuildingCollapse);
		Messenger.RemoveListener(gameObject, MsgKeys.EndGame, OnEndGame);
		Messenger.RemoveListener(gameObject, MsgKeys.ScrapbookOpened, OnScrapbookOpened);
	}

	public float getScoreDestruction()
	{
		return scoreDestruction;
	}

	public int getHighScoreDestruction()
	{
		// Stored rounded to an int, while the current score is a float.
		return PlayerPrefs.GetInt("HighScoreDestruction", 0);
	}

	public void addToScoreDestruction(float amount)
	{
		scoreDestruction += amount;
	}

	public int GetBuildingDestructionCount(Building building)
	{
		return PlayerPrefs.GetInt("LMD_" + building.landmarkName, 0);
	}

	public int getScoreSouls()
	{
		return scoreSouls;
	}

	public int getHighScoreSouls()
	{
		return PlayerPrefs.GetInt("HighScoreSouls", 0);
	}

	public void addToScoreSouls(int amount)
	{
		scoreSouls += amount;
	}

	public float getScoreAreaVoided()
	{
		return scoreAreaVoided;
	}

	public float getHighScoreAreaVoided()
	{
		return PlayerPrefs.GetFloat("HighScoreAreaVoided", 0.0f);
	}

	public float getHighScoreAreaVoidedInAcres()
	{
		// Uses 4 square meters per unit and 0.0002471055 acres per square meter. For example, 1000
		// units give 4000 m², about 0.99 acres.
		return getHighScoreAreaVoided() * 4.0f * 0.0002471055f;
	}

	public void addToScoreAreaVoided(float amount)
	{
		scoreAreaVoided += amount;
	}

	/**
	 * Returns the distance in meters. 
	 */
	public float getDistanceTraveledInMeters()
	{
		if(null != Horse.instance)
		{
			// Each unit of horse distance counts as 2 meters. The -1 returned without a horse
			// becomes -0.001 in the kilometer version.
			return Horse.instance.GetDistanceMoved() * 2.0f;
		}
		return -1;
	}

	/**
	 * Returns the distance in kilometers. 
	 */
	public float getDistanceTraveledInKilometers()
	{
		return getDistanceTraveledInMeters() * 0.001f;
	}

	/**
	 * Returns the surface area in square meters.
	 */
	public float getScoreAreaVoidedInSquareMeters()
	{
		return scoreAreaVoided * 4.0f;
	}

	/**
	 * Returns the surface area in square kilometers.
	 */
	public float getScoreAreaVoidedInSquareKilometers()
	{
		// Equals 4 square meters per unit times 1e-6 square kilometers per square meter.
		return scoreAreaVoided * 4e-06f;
	}

	/**
	 * Returns the surface area in acres. 
	 */
	public float getScoreAreaVoidedInAcres()
	{
		return scoreAreaVoided * 4.0f * 0.0002471055f;
	}

	public int getPlayCount()
	{
		// Gives 0 before the first game has ended, because PlayerPrefs returns 0 for a missing int
		// key.
		return PlayerPrefs.GetInt("PlayCount");
	}

	public int getCharacterCount()
	{
		return StaticData.instance.characterCount;
	}

	public string getCharacterTitle(int character)
	{
		return StaticData.instance.getCharacterTitle(character);
	}

	public string getCharacterDescription(int character)
	{
		return StaticData.instance.getCharacterDescription(character);
	}

	public int getCharacterCost(int character)
	{
		// A return of -1 tells callers the character is already owned.
		if(PlayerPrefs.GetInt(string.Format("CharacterPurchased{0}", character), 0) == 1)
		{
			return -1;
		}

		return StaticData.instance.getCharacterCost(character);
	}

	public void setSelectedCharacter(int character)
	{
		// Selecting a character that has not been purchased is ignored.
		if(PlayerPrefs.GetInt(string.Format("CharacterPurchased{0}", character), 0) == 1)
		{
			PlayerPrefs.SetInt("SelectedCharacter", character);
		}
	}

	public int getSelectedCharacter()
	{
		return PlayerPrefs.GetInt("SelectedCharacter", 0);
	}

	public GameObject getCharacterPrefab(int character)
	{
		return StaticData.instance.getCharacterPrefab(character);
	}

	public GameObject getChaseObjectPrefab()
	{
		return StaticData.instance.getChaseObjectPrefab();
	}

	public string getPowerUpTitle(PowerUpTypes powerUpType)
	{
		return StaticData.instance.getPowerUpTitle(powerUpType);
	}

	public string getPowerUpDescription(PowerUpTypes powerUpType)
	{
		return StaticData.instance.getPowerUpDescription(powerUpType);
	}

	public GameObject getPowerUpPrefab(PowerUpTypes powerUpType)
	{
		return StaticData.instance.getPowerUpPrefab(powerUpType);
	}

	public int getPowerUpLevel(PowerUpTypes powerUpType)
	{
		return currentPowerupLevel[(int)powerUpType];
	}

	public float getPowerUpLength(PowerUpTypes powerUpType)
	{
		return StaticData.instance.getPowerUpLength(powerUpType, currentPowerupLevel[(int)powerUpType]);
	}

	public int getPowerUpCost(PowerUpTypes powerUpType)
	{
		// Gives the cost of the next upgrade from the current level, or -1 once the level reaches
		// StaticData's total.
		if(currentPowerupLevel[(int)powerUpType] < StaticData.instance.getTotalPowerUpLevels())
		{
			return StaticData.instance.getPowerUpCost(powerUpType, currentPowerupLevel[(int)powerUpType]);
		}
		return -1;
	}

	public int getMissionGoal(MissionType missionType)
	{
		return StaticData.instance.getMissionGoal(missionType);
	}

	public string getMissionDescription(MissionType missionType)
	{
		return StaticData.instance.getMissionDescription(missionType);
	}

	public void ResetScores()
	{
		scoreDestruction = 0;
		scoreSouls = 0;
		scoreAreaVoided = 0;
	}

	public void OnStartGamePhase1()
	{
		ResetScores();

		if(false == DebugManager.instance.debugMode 
			&& false == DebugManager.instance.godMode)
		{
			Analytics.CustomEvent("startGame", null);
		}
	}

	void OnBuildingCollapse(ref Building collapsingBuilding)
	{
		if(null != collapsingBuilding)
		{
			addToScoreDestruction(collapsingBuilding.GetPropertyValue());

			if(collapsingBuilding.isLandmark)
			{
				string destructionKey = "LMD_" + collapsingBuilding.landmarkName;
				int destructionCount = PlayerPrefs.GetInt(destructionKey, 0);

				// Only the first destruction of a landmark, counted across all sessions, creates a
				// new scrapbook entry. Later destructions just raise the saved count.
				if(destructionCount <= 0)
				{
					++newScrapbookEntries;
				}

				++destructionCount;
				PlayerPrefs.SetInt(destructionKey, destructionCount);
			}
		}
	}

	void OnScrapbookOpened()
	{
		newScrapbookEntries = 0;
	}

	void OnEndGame()
	{
		// The float score is compared with the rounded stored high. For example, 1234.6 beats 1234
		// and is saved as 1235.
		if(getScoreDestruction() > getHighScoreDestruction())
		{
			PlayerPrefs.SetInt("HighScoreDestruction", Mathf.RoundToInt(getScoreDestruction()));
			SocialManager.instance.recordScore(LeaderboardKeys.DESTRUCTION, Mathf.RoundToInt(getScoreDestruction()));
		}

		if(getScoreSouls() > getHighScoreSouls())
		{
			PlayerPrefs.SetInt("HighScoreSouls", getScoreSouls());
			SocialManager.instance.recordScore(LeaderboardKeys.SOULS, getScoreSouls());
		}

		// Compared in acres but saved in raw units, because getHighScoreAreaVoidedInAcres converts
		// on read.
		if(getScoreAreaVoidedInAcres() > getHighScoreAreaVoidedInAcres())
		{
			PlayerPrefs.SetFloat("HighScoreAreaVoided", getScoreAreaVoided());
			SocialManager.instance.recordScore(LeaderboardKeys.VOID, Mathf.RoundToInt(getScoreAreaVoidedInAcres()));
		}

		// Incremented for every game, including debug and god-mode runs.
		int playCount = PlayerPrefs.GetInt("PlayCount", 0);
		playCount = playCount + 1;
		PlayerPrefs.SetInt("PlayCount", playCount);

		// Only report actual games, not troubleshooting results that can be achieved in a few seconds.
		if(false == DebugManager.instance.debugMode
			&& false == DebugManager.instance.godMode)
		{
			Analytics.CustomEvent("gameOver", new Dictionary<string, object>
			{
				{ "destruction", getScoreDestruction() },
				{ "souls", getScoreSouls() },
				{ "areaVoided", getScoreAreaVoidedInAcres() },
				{ "distance", getDistanceTraveledInMeters() },
				{ "playCount", playCount },
				{ "timePlayed", GameManager.instance.gameClock.GetElapsed() },
			});
		}
	}

	public void purchaseCharacter(int character)
	{
		PlayerPrefs.SetInt(string.Format("CharacterPurchased{0}", character), 1);
	}

	public void upgradePowerUp(PowerUpTypes powerUpType)
	{
		// Saves the new level immediately, so it persists across sessions.
		currentPowerupLevel[(int)powerUpType]++;
		PlayerPrefs.SetInt(string.Format("PowerUp{0}", (int)powerUpType), currentPowerupLevel[(int)powerUpType]);
	}
}
