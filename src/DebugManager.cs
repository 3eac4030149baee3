/*
 * Holds inspector-set debug switches that other managers read through a static instance, and
 * applies the debug time scale at Start.
 */
using UnityEngine;

/// <summary>
/// Tracks the time left on a timed effect. calculateNewDuration subtracts the time since startTime;
/// for example, duration 5 started at 10 and called at 12 leaves 3.
/// </summary>
public class CoroutineData
{
	public float startTime;
	public float duration;

	public CoroutineData()
	{
		startTime = 0;
		duration = 0;
	}

	public void calculateNewDuration()
	{
		duration -= Time.time - startTime;
	}
}

public class DebugManager : MonoBehaviour
{
	public static DebugManager instance;
	
	public bool debugMode = false;
	public bool godMode = false;
	public bool startImmediately = false;
	
	public bool enableAllPowerUps = false;
	
	public bool disableBuildingSpawns = false;

	public bool disablePeepSpawns = false;

	public bool disablePoliceSpawns = false;
	
	public ThreatManager.ThreatLevel startingThreatLevel = ThreatManager.ThreatLevel.Level0;

	public float startingHorseEvilFactor = 1.0f;

	[Header("Spawn Horse At Specific Position")]
	public bool spawnHorseAtSpecificPosition = false;
	public Vector3 spawnAtPosition = Vector3.zero;
	public Transform spawnAtTransform = null;

	[Header("Time")]
	public float timeScale = 1.0f;

	public void Awake()
	{
		instance = this;
	}

	public void Start()
	{
		if(IsDebugMode())
		{
			// The time scale is applied only in debug mode and only once, at Start.
			Time.timeScale = timeScale;
		}
	}

	public bool IsDebugMode()
	{
		return debugMode;
	}

	public bool IsGodMode()
	{
		return godMode;
	}

	public bool IsStartImmediately()
	{
		return startImmediately;
	}

	public bool IsAllPowerupsEnabled()
	{
		return enableAllPowerUps;
	}

	public bool IsSpawningAtSpecificPosition()
	{
		return spawnHorseAtSpecificPosition;
	}

	public Vector3 GetSpawnPosition()
	{
		// An assigned transform takes precedence over the fixed position.
		if(null != spawnAtTransform)
		{
			return spawnAtTransform.position;
		}

		return spawnAtPosition;
	}
}
