/*
 * Holds the scene's inspector-filled tables of characters, power-ups and missions, reached through
 * the static instance that Awake sets, so callers must run after that Awake. Each getter indexes
 * straight into its array with no bounds check: characters by plain int, power-ups by casting
 * PowerUpTypes and missions by casting MissionType. Array order must therefore follow enum order,
 * and a missing entry throws IndexOutOfRangeException.
 */
using UnityEngine;

/// <summary>
/// The scene's fixed tables: characters, power-ups and missions. Power-ups are indexed by PowerUpTypes
/// and missions by MissionType.
/// </summary>
public class StaticData : MonoBehaviour
{
	public static StaticData instance;

	[System.Serializable]
	public class CharacterData
	{
		public string title;
		public string description;
		public int cost;
		public GameObject prefab;
	}

	/// <summary>
	/// costPerLevel[n] buys level n + 1; lengthPerLevel[n] is the length at level n.
	/// </summary>
	[System.Serializable]
	public class PowerUpData
	{
		public string title;
		public string description;
		public GameObject prefab;
		public float[] lengthPerLevel;
		public int[] costPerLevel;
	}

	[System.Serializable]
	public class MissionData
	{
		public int goal;
		public string description;
	}

	public CharacterData[] characters;
	public GameObject chaseObjectPrefab;
	public PowerUpData[] powerUps;
	/// <summary>
	/// Set separately in the inspector; nothing here ties it to the lengths of lengthPerLevel or
	/// costPerLevel.
	/// </summary>
	public int totalPowerUpLevels;
	public MissionData[] missions;

	public int characterCount
	{
		get { return characters.Length; }
	}

	void Awake()
	{
		instance = this;
	}

	public string getCharacterTitle(int character)
	{
		return characters[character].title;
	}

	public string getCharacterDescription(int character)
	{
		return characters[character].description;
	}

	public int getCharacterCost(int character)
	{
		return characters[character].cost;
	}

	public GameObject getCharacterPrefab(int character)
	{
		return characters[character].prefab;
	}

	public GameObject getChaseObjectPrefab()
	{
		return chaseObjectPrefab;
	}

	public string getPowerUpTitle(PowerUpTypes powerUpType)
	{
		// The enum value is the index: SpeedBoost is 3 and reads powerUps[3]. None is 4 and works
		// only if a fifth entry exists.
		return powerUps[(int)powerUpType].title;
	}

	public string getPowerUpDescription(PowerUpTypes powerUpType)
	{
		return powerUps[(int)powerUpType].description;
	}

	public GameObject getPowerUpPrefab(PowerUpTypes powerUpType)
	{
		return powerUps[(int)powerUpType].prefab;
	}

	public float getPowerUpLength(PowerUpTypes powerUpType, int level)
	{
		// level indexes the per-level array directly, so level 0 reads the first length.
		return powerUps[(int)powerUpType].lengthPerLevel[level];
	}

	public int getTotalPowerUpLevels()
	{
		return totalPowerUpLevels;
	}

	public int getPowerUpCost(PowerUpTypes powerUpType, int level)
	{
		return powerUps[(int)powerUpType].costPerLevel[level];
	}

	public int getMissionGoal(MissionType missionType)
	{
		return missions[(int)missionType].goal;
	}

	public string getMissionDescription(MissionType missionType)
	{
		return missions[(int)missionType].description;
	}
}
