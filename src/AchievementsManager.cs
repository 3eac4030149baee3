/*
 * Tracks per-game counters from gameplay messages and unlocks achievements through SocialManager
 * once thresholds are met. OnEnable subscribes handlers to Messenger events on this gameObject,
 * and most handlers bump a counter and then call the matching CheckAchievement method. That method
 * records the achievement at 100 and sets its earned flag. StartGamePhase1 zeroes the counters but
 * not the earned flags, so an achievement is recorded at most once while this instance lives. Hot
 * Streak runs on a Timer advanced in FixedUpdate, and EndGame feeds the soul total into an
 * incremental achievement and checks landmark history saved in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementsManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so it refers to whichever instance woke most recently.
	/// </summary>
	public static AchievementsManager	instance;

	/// <summary>
	/// Every entry needs a non-empty landmarkName, because Precious Memories looks up each one's
	/// "LMD_" PlayerPrefs count, which DataManager writes.
	/// </summary>
	public Building[]  landmarkPrefabs;

	// Achievement progress
	private int					landmarksDestroyed;
	/// <summary>
	/// Earned flags are never cleared by ResetProgress, so they stop an achievement from being
	/// recorded again in later games.
	/// </summary>
	private bool				earnedHistoryRevision = false;

	private int					landmarksDestroyedByRearingUp;
	private bool				earnedPrancercise = false;

	private bool				earnedPreciousMemories = false;

	/// <summary>
	/// Accumulated already converted to acres rather than in raw area units.
	/// </summary>
	private float				voidAcresOpenedWhileLessThan25Percent;
	private bool				earnedLivinOnTheEdge = false;

	private int					policeKilled;
	private bool				earnedRespectForAuthority = false;

	private int					priestsKilled;
	private bool				earnedLivinOnAPrayer = false;

	private int					bearsKilled;
	private bool				earnedPairOBears = false;

	private int					helicoptersKilled;
	private bool				earnedGetToTheChopper = false;

	/// <summary>
	/// Non-null only while a streak with a multiplier of at least 5 is being timed. It is cleared
	/// when the bonus resets or the timer elapses.
	/// </summary>
	private Timer				timerHotStreak;
	private float				hotStreakSeconds = 30.0f;
	private bool				earnedHotStreak = false;

	private bool				earnedSoulGlow = false;

	private int					voidOnThePlatteBlocksVoided;
	private bool				earnedVoidOnThePlatte = false;

    public void Awake()
    {
        instance = this;

        // Only logs here; CheckAchievementPreciousMemories returns false later when the array is
        // null.
        if(null == landmarkPrefabs)
        {
            Debug.LogError("landmarkPrefabs is null!");
        }
    }

	void OnEnable()
	{
		// Each listener is keyed to this gameObject and must be removed in OnDisable with the same
		// key and handler.
		Messenger.AddListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);

		Messenger<Building>.AddListener(gameObject, MsgKeys.BuildingCollapse, OnBuildingCollapse);
		Messenger<float, CityBlock>.AddListener(gameObject, MsgKeys.CityBlockVoided, OnCityBlockVoided);
		Messenger<PeepGuard>.AddListener(gameObject, MsgKeys.PoliceDied, OnPoliceDied);
		Messenger<PeepGuard>.AddListener(gameObject, MsgKeys.PriestDied, OnPriestDied);
		Messenger<PeepGuard>.AddListener(gameObject, MsgKeys.BearDied, OnBearDied);
		Messenger<PeepGuard>.AddListener(gameObject, MsgKeys.HelicopterDied, OnHelicopterDied);
		Messenger<float, Vector3>.AddListener(gameObject, MsgKeys.SoulConsumeBonusIncremented, OnSoulConsumeBonusIncremented);
		Messenger.AddListener(gameObject, MsgKeys.SoulConsumeBonusReset, OnSoulConsumeBonusReset);

		Messenger.AddListener(gameObject, MsgKeys.EndGame, OnEndGame);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1);

		Messenger<Building>.RemoveListener(gameObject, MsgKeys.BuildingCollapse, OnBuildingCollapse);
		Messenger<float, CityBlock>.RemoveListener(gameObject, MsgKeys.CityBlockVoided, OnCityBlockVoided);
		Messenger<PeepGuard>.RemoveListener(gameObject, MsgKeys.PoliceDied, OnPoliceDied);
		Messenger<PeepGuard>.RemoveListener(gameObject, MsgKeys.PriestDied, OnPriestDied);
		Messenger<PeepGuard>.RemoveListener(gameObject, MsgKeys.BearDied, OnBearDied);
		Messenger<PeepGuard>.RemoveListener(gameObject, MsgKeys.HelicopterDied, OnHelicopterDied);
		Messenger<float, Vector3>.RemoveListener(gameObject, MsgKeys.SoulConsumeBonusIncremented, OnSoulConsumeBonusIncremented);
		Messenger.RemoveListener(gameObject, MsgKeys.SoulConsumeBonusReset, OnSoulConsumeBonusReset);

		Messenger.RemoveListener(gameObject, MsgKeys.EndGame, OnEndGame);
	}

	void FixedUpdate()
	{
		// Time.deltaTime read during FixedUpdate gives the fixed step, so the streak timer
		// advances in physics steps.
		UpdateTimers();
	}

	public void OnStartGamePhase1()
	{
		ResetProgress();
	}

	void OnEndGame()
	{
		// Adds this game's whole soul count to the incremental achievement at every game end.
		// Precious Memories is checked here because it depends on landmark counts persisted across
		// games.
		IncrementAchievementOhTheHumanity();
		CheckAchievementPreciousMemories();
	}

	void OnBuildingCollapse(ref Building buildingInstance)
	{
		// Checked on every collapse rather than on police deaths, since the condition is a
		// destruction score of at least 10000 with no police killed.
		CheckAchievementRespectForAuthority();
        if(buildingInstance.isLandmark)
		{
            ++landmarksDestroyed;
            CheckAchievementHistoryRevision();

			// The horse must be in its rearing-up state at the moment the landmark collapses. A
			// new State wrapping StateRearingUp is built for the comparison.
			if(Horse.instance.IsState(new StateMachine.State(Horse.instance.StateRearingUp)))
			{
				++landmarksDestroyedByRearingUp;
				CheckAchievementPrancercise();
			}
		}
	}

	void OnCityBlockVoided(ref float surfaceArea, ref CityBlock block)
	{
		// The value is a fraction of max, so 0.25 means 25%, and exactly 25% still counts.
		if(Horse.instance.GetEvilPowerAsPercentOfMax() <= 0.25f)
		{
			// Converts area to acres with the same factor DataManager uses. For example, 10117
			// area units give 10117 × 4 × 0.0002471055 ≈ 10 acres, which is this achievement's
			// threshold.
			voidAcresOpenedWhileLessThan25Percent += surfaceArea * 4.0f * 0.0002471055f;
			CheckAchievementLivinOnTheEdge();
		}

		// Counted separately from the evil-power condition, so a tagged block can add to both
		// achievements in one call.
		if(MultiTagsHelperMethods.HasTag(block.gameObject, "platte"))
		{
			++voidOnThePlatteBlocksVoided;
			CheckAchievementVoidOnThePlatte();
		}
	}

	void OnPoliceDied(ref PeepGuard guardInstance)
	{
		// No check follows, because a single police death sets this above zero and blocks Respect
		// For Authority for the rest of the game.
		++policeKilled;
	}

    void OnPriestDied(ref PeepGuard guardInstance)
	{
		++priestsKilled;
		CheckAchievementLivinOnAPrayer();
	}

    void OnBearDied(ref PeepGuard guardInstance)
	{
		++bearsKilled;
		CheckAchievementPairOBears();
	}
	
    void OnHelicopterDied(ref PeepGuard guardInstance)
	{
		++helicoptersKilled;
		CheckAchievementGetToTheChopper();
	}

	void OnSoulConsumeBonusIncremented(ref float soulConsumeBonusMultiplier, ref Vector3 soulPosition)
	{
		// The timer starts only when the multiplier first reaches 5. Later increments don't
		// restart it, so the bonus must go 30 seconds without a reset.
		if(null == timerHotStreak && soulConsumeBonusMultiplier >= 5.0f)
		{
			timerHotStreak = new Timer(hotStreakSeconds, false);
		}
	}

    void OnSoulConsumeBonusReset()
	{
		// Dropping the timer cancels a streak in progress.
		timerHotStreak = null;
	}

	/// <summary>
	/// Like the other Check methods, this returns true only on the call that unlocks the
	/// achievement. It returns false when already earned or below the threshold of 5 tagged blocks.
	/// </summary>
	public bool CheckAchievementVoidOnThePlatte()
	{
		if(false == earnedVoidOnThePlatte)
		{
			if(voidOnThePlatteBlocksVoided >= 5)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.VOID_ON_THE_PLATTE, 100.0f);
				Debug.Log("Earned achievement_void_on_the_platte!");
				earnedVoidOnThePlatte = true;
				return true;
			}
		}
		return false;
	}

    public bool CheckAchievementHistoryRevision()
	{
		if(false == earnedHistoryRevision)
		{
			if(landmarksDestroyed >= 10)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.HISTORY_REVISION, 100.0f);
				Debug.Log("Earned achievement_history_revision!");
				earnedHistoryRevision = true;
				return true;
			}
		}
		return false;
	}

	public bool CheckAchievementPrancercise()
	{
		if(false == earnedPrancercise)
		{
			if(landmarksDestroyedByRearingUp >= 5)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.PRANCERCISE, 100.0f);
				Debug.Log("Earned achievement_prancercise!");
				earnedPrancercise = true;
				return true;
			}
		}
		return false;
	}

	public bool CheckAchievementLivinOnAPrayer()
	{
		if(false == earnedLivinOnAPrayer)
		{
			if(priestsKilled >= 3)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.LIVIN_ON_A_PRAYER, 100.0f);
				Debug.Log("Earned achievement_livin_on_a_prayer!");
				earnedLivinOnAPrayer = true;
				return true;
			}
		}
		return false;
	}

	public bool CheckAchievementLivinOnTheEdge()
	{
		if(false == earnedLivinOnTheEdge)
		{
			if(voidAcresOpenedWhileLessThan25Percent >= 10.0f)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.LIVIN_ON_THE_EDGE, 100.0f);
				Debug.Log("Earned achievement_livin_on_the_edge!");
				earnedLivinOnTheEdge = true;
				return true;
			}
		}
		return false;
	}

	public bool CheckAchievementPairOBears()
	{
		if(false == earnedPairOBears)
		{
			if(bearsKilled >= 2)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.PAIR_O_BEARS, 100.0f);
				Debug.Log("Earned achievement_pair_o_bears!");
				earnedPairOBears = true;
				return true;
			}
		}
		return false;
	}

	public bool CheckAchievementRespectForAuthority()
	{
		if(false == earnedRespectForAuthority)
		{
			// Both conditions must hold during the same collapse. For example, a score of 12000
			// with one police kill never qualifies.
			if(policeKilled <= 0
				&& DataManager.instance.getScoreDestruction() >= 10000.0f)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.RESPECT_FOR_AUTHORITY, 100.0f);
				Debug.Log("Earned achievement_respect_for_authority!");
				earnedRespectForAuthority = true;
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Has no threshold of its own; UpdateTimers calls it once the streak timer has elapsed.
    /// </summary>
    bool CheckAchievementHotStreak()
	{
		if(false == earnedHotStreak)
		{
			SocialManager.instance.recordAchievement(AchievementKeys.HOT_STREAK, 100.0f);
			Debug.Log("Earned achievement_hot_streak!");
			earnedHotStreak = true;
			return true;
		}
		return false;
	}

	public bool CheckAchievementGetToTheChopper()
	{
		if(false == earnedGetToTheChopper)
		{
			if(helicoptersKilled >= 1)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.GET_TO_THE_CHOPPER, 100.0f);
				Debug.Log("Earned achievement_get_to_the_chopper!");
				earnedGetToTheChopper = true;
				return true;
			}
		}
		return false;
	}

	public bool CheckAchievementSoulGlow()
	{
		if(false == earnedSoulGlow)
		{
			// Reads the current game's soul score from DataManager; 100 or more unlocks it.
			if(DataManager.instance.getScoreSouls() >= 100)
			{
				SocialManager.instance.recordAchievement(AchievementKeys.SOUL_GLOW, 100.0f);
				Debug.Log("Earned achievement_soul_glow!");
				earnedSoulGlow = true;
				return true;
			}
		}
		return false;
	}

    public bool CheckAchievementPreciousMemories()
    {
		if(earnedPreciousMemories)
		{
			return false;
		}

        if(null == landmarkPrefabs || landmarkPrefabs.Length == 0)
        {
            return false;
        }

        // Stops at the first landmark that has an empty name or has never been destroyed. For
        // example, with saved counts 2, 0 and 1 it returns false at index 1 without recording
        // anything.
        for(int iLandmark = 0; iLandmark < landmarkPrefabs.Length; ++iLandmark)
        {
            if(null == landmarkPrefabs[iLandmark].landmarkName || landmarkPrefabs[iLandmark].landmarkName.Length <= 0)
            {
                Debug.LogError("landmarkPrefabs[" + iLandmark + "].landmarkName is null or empty.");
                return false;
            }

            int numTimesDestroyed = PlayerPrefs.GetInt("LMD_" + landmarkPrefabs[iLandmark].landmarkName, 0);
            
            if(numTimesDestroyed <= 0)
            {
                return false;
            }
        }

		SocialManager.instance.recordAchievement(AchievementKeys.PRECIOUS_MEMORIES, 100.0f);
		Debug.Log("Earned achievement_precious_memories!");
        earnedPreciousMemories = true;
        return true;
    }

    public void IncrementAchievementOhTheHumanity()
    {
		// For example, a game ending with 250 souls adds 250 steps toward the achievement.
		SocialManager.instance.incrementAchievement(AchievementKeys.OH_THE_HUMANITY, DataManager.instance.getScoreSouls());
		Debug.Log("Earned " + DataManager.instance.getScoreSouls() + " towards achievement_oh_the_humanity!");
    }

    void ResetProgress()
    {
        // Only per-game counters are reset; earned flags and the streak timer keep their state.
        landmarksDestroyed = 0;
		landmarksDestroyedByRearingUp = 0;
		voidAcresOpenedWhileLessThan25Percent = 0.0f;
		policeKilled = 0;
		priestsKilled = 0;
		bearsKilled = 0;
		helicoptersKilled = 0;
		voidOnThePlatteBlocksVoided = 0;
	}

	void UpdateTimers()
	{
		if(timerHotStreak != null)
		{
			timerHotStreak.Update(Time.deltaTime);
			if(timerHotStreak.GetIsElapsed())
			{
				// Cleared before the check so the elapsed timer awards only once. A new streak
				// needs another bonus increment of at least 5.
				timerHotStreak = null;
				CheckAchievementHotStreak();
			}
		}
	}
}
