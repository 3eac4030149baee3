using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class GameManager : MonoBehaviour {
	public static GameManager instance;

	// general settings
	public Stopwatch gameClock;
	public Transform fxManager;
	[Header("General Settings")]
	public GameGenre genre = GameGenre.Topdown;
	public bool m_ShowCinematic = false;	// This prevents player movement until you click logo
	public bool showTutorial = false;
	public bool runInBackground = false;

	// connections
	[Header("Gameplay")]
	public LayerMask layerHorse;
	public LayerMask layerAntiHorse;
	public LayerMask layerGuardians;
	public LayerMask layerSpawnablesActivator;
	public LayerMask layerSpawnablesCuller;
	public LayerMask layerFinalBoundaries;
	public LayerMask layerHorseNavigationBlockers;
	public LayerMask layerWaypointCollider;		// waypoints have a trigger collider whose location is the waypoint's position in the scene
	public SphereCollider waypointCollider;
	private Transform thisTransform;
	private Horse theHorse;
	private GameObject character;
	private int activeCharacter;

	public delegate void PlayerSpawnHandler();
	public event PlayerSpawnHandler onPlayerSpawn;

	// gameplay manager settings
	public Camera gameCamera;	// 'eye-cam' in the new jargon
	public Collider spawnablesActivatorCollider;

	//City
	public SAMCity TheCity;

	//Peeps
	public SpawnerBatch PeepSpawner;
	public SpawnerBatch PoliceSpawner;
	public Soul soulPrefab;
	public Peep peepPrefab;

	//Blocks
	public RageSpline rageSplineNormalCityBlockPrefab;
	public RageSpline rageSplineLandmarkCityBlockPrefab;
	public RageSpline rageSplineParkCityBlockPrefab;
	public RageSpline rageSplineOrangeCityBlockPrefab;
	public RageSpline rageSplinePurpleCityBlockPrefab;
	public RageSpline rageSplineWaterPrefab;
	public RageSpline rageSplineVoidCityBlockPrefab;
	public RageSpline rageSplineVoidWaterPrefab;

	//Fx
	public BasicEffect FXVoidBurst;
	public BasicEffect FXVoidBlock;
	public BasicEffect FXVoidWater;


	// runtime vars
	[HideInInspector]
	public bool gameIsRestarting = false;
	private bool gamePaused = false;
	private bool gameActive = false;

	private bool firstOnAppPauseEvent = true;

	void Awake() {
		instance = this; // singleton instance
		thisTransform = transform;

		// The city and peep spawning start off, matching the main menu shown at launch.
		DisableObjectsForMainMenu(true);

		if (null != spawnablesActivatorCollider) {
			// The activator stays off until a round starts so spawnables are not triggered in the
			// menu.
			spawnablesActivatorCollider.gameObject.SetActive(false);
		}

		BasicEffect.fxManager = fxManager;
	}

	// Use this for initialization
	void Start() {
		Application.runInBackground = runInBackground; // so the game runs even if the Unity Editor doesn't have focus

		if (DebugManager.instance.IsStartImmediately()) {
			StartGame(false);
		} else {
			GUIManager.instance.showGUI(GUIState.MainMenu);
		}
	}

	void OnEnable() {
		Messenger<float, CityBlock>.AddListener(gameObject, MsgKeys.CityBlockVoided, OnCityBlockVoided);
		Messenger.AddListener(gameObject, MsgKeys.OutOfEvilPower, OnOutOfEvilPower);
		Messenger<PeepGuard>.AddListener(gameObject, MsgKeys.HelicopterDied, OnHelicopterDied);
	}

	void OnDisable() {
		Messenger<float, CityBlock>.RemoveListener(gameObject, MsgKeys.CityBlockVoided, OnCityBlockVoided);
		Messenger.RemoveListener(gameObject, MsgKeys.OutOfEvilPower, OnOutOfEvilPower);
		Messenger<PeepGuard>.RemoveListener(gameObject, MsgKeys.HelicopterDied, OnHelicopterDied);
	}

	void OnApplicationPause(bool pause) {
		if (!pause) {
			// The first unpause notification after launch is ignored; every later resume while a
			// round is active opens the pause state instead of resuming play.
			if (firstOnAppPauseEvent) { // skip unpause on first firing
				firstOnAppPauseEvent = false;
				return;
			}

			// application just unpaused. Do we need to do anything?
			if (gameActive) {
				PauseGame(true);
			}
		}
	}

	public Horse GetTheHorse() {
		return theHorse;
	}

	/// <summary>
	/// Returns -1 when no horse exists, which callers can test for to tell absence from an empty
	/// bar.
	/// </summary>
	public float GetEvilPowerAsPercentOfMax() {
		if (null != theHorse) {
			return theHorse.GetEvilPowerAsPercentOfMax();
		}

		return -1f;
	}

	public float GetVoidPowerAsPercentOfMax() {
		if (null != theHorse) {
			return theHorse.GetVoidPowerAsPercentOfMax();
		}
		
		return -1f;
	}

	public void StartGame(bool fromRestart) {
		if (DebugManager.instance.debugMode) {
			Debug.Log("Starting game.");
		}

		DisableObjectsForMainMenu(false);

		// so we can reset character if it has changed
		activeCharacter = -1;
		// non-synchronous to take care of simple loading
		spawnCharacter();

		// Phase 1 must reach every listener before phase 2 so objects can link to each other
		// before any of them starts.
		Messenger.BroadcastToAllListeners(MsgKeys.StartGamePhase1); // get objects ready, give them references to each other, etc.
		Messenger.BroadcastToAllListeners(MsgKeys.StartGamePhase2); // start the game, this is after all objects have startable references

		if (null != gameCamera) {
			FollowTransform followScript = gameCamera.GetComponent<FollowTransform>();
			if (null != followScript) {
				// Assumes spawnCharacter above has set theHorse; the follow target is the new
				// character's transform.
				followScript.SetFollowTarget(theHorse.transform);
			}
		}

		if (null != spawnablesActivatorCollider) {
			spawnablesActivatorCollider.gameObject.SetActive(true);
		}

		MasterAudio.FireCustomEvent("startGame", thisTransform);

		if (null != gameClock) {
			gameClock.Reset();
			gameClock.Go();
		}
		gameActive = true;
	}

	public void RestartGame(bool start) {
		gameIsRestarting = true;

		// restart may be done from the pause menu, so unpause at intercede
		if (gamePaused) {
			// Time scale is restored before ending the round, since at 0 the death delay and any
			// WaitForSeconds would not advance.
			gamePaused = false;
			Time.timeScale = 1f;
			EndGame(GameOverType.Quit, false);
		}

		Messenger.BroadcastToAllListeners(MsgKeys.RestartGame); // reset GUI, particles, etc.
		// Forced respawn replaces the character destroyed by EndGame even when the selection has
		// not changed.
		spawnCharacter(true);
		if (start) {
			StartGame(true);
		}
		gameIsRestarting = false;
	}

	public void EndGame(GameOverType gameOverType, bool waitForFrame) {
		// A deferred end is dropped once the round is already inactive, so repeated out-of-power
		// messages queue only one coroutine; the immediate path always runs so pause-menu quits
		// can finish.
		if (!gameActive && waitForFrame) {
			return;
		}

		if (null != gameClock) {
			gameClock.Pause();
		}
		gameActive = false;
		gamePaused = false;

		if (waitForFrame) {
			// Waiting lets colliders triggered this frame finish, so kill counts and particles are
			// settled before the end is broadcast.
			StartCoroutine(waitForFrameGameOver(gameOverType)); // prevent race condition with particles triggered by collider
		} else {
			if (DebugManager.instance.debugMode) {
				Debug.Log("Ending game.");
			}

			Messenger.BroadcastToAllListeners(MsgKeys.EndGame); // stop player, kill monsters, etc.

			if (null != spawnablesActivatorCollider) {
				spawnablesActivatorCollider.gameObject.SetActive(false);
			}

			// Update this if we have multiple characters that will need to die
			float delay = theHorse.delayForDeathFX;
			// The horse reference is cleared after scheduling its destruction, so a later EndGame
			// before a respawn would fail on the delay read above.
			if (theHorse.enabled) {
				theHorse.OnGameOver(gameOverType);
				Destroy(theHorse.gameObject, delay);
				theHorse = null;
			}

			// Quit endings skip the game-over sound and GUI, which only a lost round shows.
			if (gameOverType == GameOverType.Normal) {
				MasterAudio.FireCustomEvent("gameOver", thisTransform);
				GUIManager.instance.OnGameOver();
			}
		}
	}

	public void PauseGame(bool pause) {
		// Repeated calls with the same state return early so the clock, audio events and broadcast
		// are not fired twice.
		if (gamePaused == pause) {
			return;
		}

		if (null != PeepSpawner) {
			// Spawning stays off while the debug flag disables peeps, regardless of pause state.
			PeepSpawner.SetSpawningEnabled(!pause && !DebugManager.instance.disablePeepSpawns);
		}

		if (pause) {
			MasterAudio.FireCustomEvent("pauseGame", thisTransform);
			if (null != gameClock) {
				gameClock.Pause();
			}
		} else {
			MasterAudio.FireCustomEvent("resumeGame", thisTransform);
			if (null != gameClock) {
				gameClock.Go();
			}
		}

		// in case this line is removed, while game is paused GUIManager sets mousePos variable redundantly, which triggers evil horse walking
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GamePaused, ref pause); // stop temporal events like egg countdowns, egg crackings, etc.
		// Time scale is set last, after listeners have reacted to the pause broadcast at the old
		// scale.
		gamePaused = pause;
		Time.timeScale = (pause) ? 0f : 1f;
	}

	// used by quit button and during developoment
	public void quitApp() {
		Messenger.BroadcastToAllListeners(MsgKeys.QuitApp); // save high score, egg status, etc...
	}

	// status indicator
	public bool IsGameActive() {
		return gameActive;
	}

	public bool IsGamePaused() {
		return gamePaused;
	}

	public bool IsPlayerInControl() {
		return null != theHorse && theHorse.IsPlayerInControl();
	}

	public void activatePowerUp(PowerUpTypes powerUpType, bool activate) {
		if (activate) {
			PowerUpManager.instance.deactivatePowerUp();
			PowerUpManager.instance.activatePowerUp(powerUpType);
		}
		
		theHorse.activatePowerUp(powerUpType, activate);

		GUIManager.instance.activatePowerUp(powerUpType, activate, DataManager.instance.getPowerUpLength(powerUpType));
	}

	public void toggleTutorial() {
		showTutorial = !showTutorial;
	}

	public void backToMainMenu(bool restart) {
		// might be paused, so we have to go to main menu gracefully
		if (gamePaused) {
			PauseGame(false);
			EndGame(GameOverType.Quit, false);
			DisableObjectsForMainMenu(true);
		}

		if (restart) {
			RestartGame(false);
		}

		GUIManager.instance.showGUI(GUIState.MainMenu);
	}

	public void showStore(bool show) {
		// only allow to applyUpgrades from store
		if (!show) {
			spawnCharacter();
		}
		
		// Hides the character while the store is open; closing it respawns first so a newly chosen
		// character is the one reactivated. Before the first round there is no character yet.
		if (null != character) {
			Utilities.ActiveRecursively(character.transform, !show);
		}
	}

	public void upgradePowerUp(PowerUpTypes powerUpType) {
		DataManager.instance.upgradePowerUp(powerUpType);
	}

	public void selectCharacter(int character) {
		// Only an owned character, cost -1, that differs from the current choice is selected;
		// others need purchaseCharacter.
		if (DataManager.instance.getCharacterCost(character) == -1 && DataManager.instance.getSelectedCharacter() != character) {
			DataManager.instance.setSelectedCharacter(character);
		}
	}

	public void purchaseCharacter(int character) {
		DataManager.instance.purchaseCharacter(character);
		DataManager.instance.setSelectedCharacter(character);
	}

	// message callbacks
	private void OnOutOfEvilPower() {
		// eventually move this to GameplayManager
		EndGame(GameOverType.Normal, true);
	}

	private void OnCityBlockVoided(ref float surfaceArea, ref CityBlock block) {
		DataManager.instance.addToScoreAreaVoided(surfaceArea);
	}

	private void OnHelicopterDied(ref PeepGuard helicopter) {
		DataManager.instance.addToScoreDestruction(helicopter.GetPropertyValue());
	}

	public void OnStartSettingPreferredDirectionForHorse() {
		if (null != theHorse) {
			theHorse.OnStartSettingPreferredDirection();
		}
	}

	public void OnSetPreferredDirectionForHorse() {
		if (null != theHorse) {
			theHorse.OnSetPreferredDirection();
		}
	}
	
	public void OnDoneSettingPreferredDirectionForHorse() {
		if (null != theHorse) {
			theHorse.OnDoneSettingPreferredDirection();
		}
	}

	private void spawnCharacter() {
		spawnCharacter(false);
	}

	private void spawnCharacter(bool forceRespawn) {
		// already has chosen character
		if (!forceRespawn && activeCharacter == DataManager.instance.getSelectedCharacter()) {
			return;
		}

		// delete old character
		if (character != null) {
			Destroy(character);
		}

		activeCharacter = DataManager.instance.getSelectedCharacter();

		character = Instantiate(DataManager.instance.getCharacterPrefab(activeCharacter));
		// The horse is read from the singleton set by the new prefab rather than from the
		// instantiated object, so the prefab must contain a Horse that sets Horse.instance during
		// instantiation.
		theHorse = Horse.instance;
		theHorse.init();

		// broadcast that we spawned a character. Horse is singleton for now is practice so this isn't used, but if that isnt true, then we might want this event to grab horse so we dont have to search for it
		if (onPlayerSpawn != null) {
			onPlayerSpawn();
		}
	}

	IEnumerator waitForFrameGameOver(GameOverType gameOverType) {
		yield return new WaitForEndOfFrame(); // make sure all colliders are dead this frame so kill count is right.

		// Called with waitForFrame false, so the inactive-round guard does not stop this second
		// pass.
		EndGame(gameOverType, false);
		yield return new WaitForSeconds(1f);
		GUIManager.instance.showGUI(GUIState.EndGame);
	}

	void DisableObjectsForMainMenu(bool goingToMainMenu) {
		TheCity.gameObject.SetActive(!goingToMainMenu);
		if (null != PeepSpawner) {
			bool enable = !goingToMainMenu && !DebugManager.instance.disablePeepSpawns;
			PeepSpawner.SetSpawningEnabled(enable);
		}
	}
}
