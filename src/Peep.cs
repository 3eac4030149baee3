using UnityEngine;
using DarkTonic.MasterAudio;

public class Peep : MonoBehaviour
{
	[Header("Behavior")]
	public bool tryToRunAwayFromHorse = true;
	public PeepManager.SpeechTypes speechType = PeepManager.SpeechTypes.AboutHorse;

	public GameObject fxBackground;
	public ParticleSystem fxSurprise;
	public BasicEffect FXPeepHitPrefab;
	public BasicEffect fxSpawn;
	public BasicEffect[] fxDeaths;
	public Soul soulPrefab;

	[Header("Death")]
	public float lingerAfterDeathTime = 3.0f;
	public bool despawnOnCullableTriggerExit = true;

	[Header("Animations")]
	public SmoothMoves.BoneAnimation myBoneAnimation;
	public bool adjustAnimationWithMySpeed;
	public string animNameRun = "Run";
	/// <summary>
	/// Indexed in parallel with fxDeaths, so the random death picks both effect and animation.
	/// </summary>
	public string[] animNameDeaths; // Must have the same number of entries as Fx Death Prefabs. Leave blank for no animation

	protected float timeBeforeDamageAllowedAgain = 1.0f;
	
	protected Spawnable mySpawnable;
	protected Mover myMover;
	protected MoverPathfinder myMoverPathfinder;

	protected bool isAlive = false;
	protected Timer timerDamageAllowed;

	protected virtual void Awake()
	{
		mySpawnable = GetComponent<Spawnable>();
		myMover = GetComponent<Mover>();
		myMoverPathfinder = GetComponent<MoverPathfinder>();
	}

	/// <summary>
	/// OnEnable - Listen for messages
	/// </summary>
	protected virtual void OnEnable()
	{
		Messenger<bool>.AddListener(gameObject, MsgKeys.GamePaused, OnGamePaused);
		Messenger<Collider>.AddListener(gameObject, MsgKeys.VisionSphereEntered, OnVisionSphereEntered);
		Messenger.AddListener(gameObject, MsgKeys.Spawn, OnSpawn);
		Messenger<SpawnNode>.AddListener(gameObject, MsgKeys.SetSpawnNode, OnSetSpawnNode);
		Messenger.AddListener(gameObject, MsgKeys.RestartGame, OnRestartGame);
		Messenger.AddListener(gameObject, MsgKeys.EndGame, OnEndGame);
	}

	/// <summary>
	/// OnDisable - Cancel messages
	/// </summary>
	protected virtual void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.GamePaused, OnGamePaused);
		Messenger<Collider>.RemoveListener(gameObject, MsgKeys.VisionSphereEntered, OnVisionSphereEntered);
		Messenger.RemoveListener(gameObject, MsgKeys.Spawn, OnSpawn);
		Messenger<SpawnNode>.RemoveListener(gameObject, MsgKeys.SetSpawnNode, OnSetSpawnNode);
		Messenger.RemoveListener(gameObject, MsgKeys.RestartGame, OnRestartGame);
		Messenger.RemoveListener(gameObject, MsgKeys.EndGame, OnEndGame);
	}

	protected virtual void FixedUpdate()
	{
		DoPeepMovement();
		UpdateDamageAllowedTimer();
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		if (!isAlive)
			return;

		if (!other.gameObject.IsInLayerMask(GameManager.instance.layerHorse))
			return;
		
		// A live timer means a hit already landed; later damage is left to OnTriggerStay once the
		// timer elapses.
		if (timerDamageAllowed != null)
			return;
		
		// Computer invincibility states
		if (CheckInvincibleStates())
			return;


		// Just entered the horse, do as much damage as we would by staying in
		int healthRemaining = mySpawnable.DoDamage(GameManager.instance.GetTheHorse().damagePerSecond);

		if (healthRemaining <= 0)
		{
			Die();
		}
		else // Not enough to die, so throw up a damage FX and start timer
		{
			if (null != FXPeepHitPrefab)
				BasicEffect.PlayEffect(gameObject, FXPeepHitPrefab);
			timerDamageAllowed = new Timer(timeBeforeDamageAllowedAgain, false);
		}
	}

	protected virtual void OnTriggerStay(Collider other)
	{
		if (!isAlive)
			return;

		if (!other.gameObject.IsInLayerMask(GameManager.instance.layerHorse))
			return;

		// Only do damage if damage is allowed (note that this will be null if the peep entered the scene already inside the horse's capsule)
		if (timerDamageAllowed == null || !timerDamageAllowed.GetIsElapsed())
			return;

		// Staying inside a stationary horse does no harm, except when the collider is tagged as an
		// eye laser.
		if (Horse.instance.IsMoving() || other.gameObject.tag == "EyeLaser")
		{
			int healthRemaining = mySpawnable.DoDamage(GameManager.instance.GetTheHorse().damagePerSecond);
			if (healthRemaining <= 0)
			{
				Die();
				timerDamageAllowed = null;
			}
			else // Not enough to die, so throw up a damage FX and reset the timer
			{
				if (null != FXPeepHitPrefab)
					BasicEffect.PlayEffect(gameObject, FXPeepHitPrefab);
				timerDamageAllowed.Reset();
			}
		}
	}

	protected virtual void OnTriggerExit(Collider other)
	{
		if (!isAlive)
			return;

		// Leaving the culling area returns the peep to the pool, unless a spawn node was just
		// assigned.
		if (despawnOnCullableTriggerExit && other.gameObject.IsInLayerMask(GameManager.instance.layerSpawnablesCuller))
		{
			// Must exit the trigger area before spawn node is determined valid
			Despawn();
		}
	}

	public virtual bool IsAttacking()
	{
		return false;
	}

	public virtual bool IsReadyToMove()
	{
		return true;
	}

	public virtual bool IsAlive()
	{
		return isAlive;
	}

	public virtual void Despawn()
	{
		// Put us back in the pool
		if (null != mySpawnable)
			mySpawnable.Despawn();
		if (null != myBoneAnimation)
			myBoneAnimation.Stop();

		// Sent to every listener so managers can drop this peep from their tracking.
		Peep deadPeep = this;
		Messenger<Peep>.BroadcastToAllListeners(MsgKeys.PeepDespawned, ref deadPeep);
	}

	public virtual void Die()
	{
		// Cleared first so trigger and movement code ignore this peep while it lingers before
		// despawning.
		isAlive = false;

		// Soul release
		if (null != soulPrefab)
		{
			// Release a soul
			ReleaseSoul(transform.position);
		}

		// Death FX
		if (fxDeaths != null)
		{
			// Upper bound is exclusive, so any index into fxDeaths can be picked; with an empty
			// array the index is out of range and PlayDieFX plays nothing.
			int randomDeath = Random.Range(0, fxDeaths.Length);
			PlayDieFX(randomDeath);
		}

		if (gameObject.HasTag("peep"))
			MasterAudio.PlaySound3DAtTransformAndForget("Peep Death Score", transform);

		// Disable background FX if there is one
		if (null != fxBackground)
			fxBackground.SetActive(false);

		// Despawn after we are finished fading away
		Invoke("Despawn", lingerAfterDeathTime);
	}

	public void ReleaseSoul(Vector3 position)
	{
		// Uses the prefab's own local rotation so every soul spawns with the same orientation.
		Quaternion localOrientation = soulPrefab.transform.localRotation;

		// Spawn, position, and orient the soul
		GameObject newSoul = PoolBoss.Spawn(soulPrefab.transform, position, localOrientation).gameObject;
		newSoul.GetComponent<Soul>().Spawn();
	}

	public virtual void OnSpawn()
	{
		isAlive = true;
		// A despawn still pending from a previous life would end this one.
		CancelInvoke("Despawn");
		// Re-armed on each spawn because assigning a spawn node turns it off.
		despawnOnCullableTriggerExit = true;

		CalculateNewFuturePath();

		// Enable background if there is one
		if (null != fxBackground)
			fxBackground.SetActive(true);

		// Play by looping the run animation
		if (null != myBoneAnimation)
			myBoneAnimation.CrossFade(animNameRun, 0.3f, PlayMode.StopAll); // Run animation

		// Pooled peeps keep mover state from a previous life, so a flee target set earlier is
		// cleared here; bosses keep theirs.
		if (null != myMover && !gameObject.HasTag("boss"))
		{
			// Reset the mover's settings from previous instances of this peep
			myMover.moveAwayFromTargetObject = false;
			myMover.targetObject = null;
		}

		BasicEffect.PlayEffect(gameObject, fxSpawn);
	}

	public void OnSetSpawnNode(ref SpawnNode newNode)
	{
		// While a spawn node is set, exiting the culling area must not despawn the peep.
		despawnOnCullableTriggerExit = false;
	}

	public virtual void OnVisionSphereEntered(ref Collider other)
	{
		if (!isAlive)
			return;

		if (!other.gameObject.IsInLayerMask(GameManager.instance.layerHorse))
			return;

		// Only the aura collider counts, not any other horse-layer collider.
		if (!other.gameObject.HasTag("horseaura"))
			return;

		// Do what should be done when the horse is near
		if (tryToRunAwayFromHorse)
		{
			// The mover flees from the horse instead of approaching it, then a new path is
			// requested.
			myMover.moveAwayFromTargetObject = true;
			myMover.targetObject = Horse.instance.gameObject;
			if (fxSurprise)
				fxSurprise.Emit(1);
			CalculateNewFuturePath();
		}

		if (speechType != PeepManager.SpeechTypes.None)
		{
			// Ask the peep manager to speak for us
			Peep newSpeaker = this;
			// The manager decides who actually speaks, so many peeps seeing the horse at once do
			// not all talk.
			Messenger<Peep, PeepManager.SpeechTypes>.BroadcastToAllListeners(MsgKeys.PeepSaysSomething, ref newSpeaker, ref speechType);
		}
	}

	/// <summary>
	/// OnGamePaused - Handle when the game is paused
	/// </summary>
	private void OnGamePaused(ref bool paused)
	{
		if (null != myBoneAnimation)
		{
			if (paused)
				myBoneAnimation.enabled = false;
			else
				myBoneAnimation.enabled = true;
		}
	}

	protected virtual void OnRestartGame()
	{
		// Cleared so the despawning peep takes no damage or movement in the meantime.
		isAlive = false;
		Despawn();
	}

	protected virtual void OnEndGame()
	{
		myMover.targetObject = null;
		Despawn();
	}

	protected virtual void CalculateNewFuturePath()
	{
		// Ask our path finder to update its path
		if (null != myMoverPathfinder)
			myMoverPathfinder.OnCalculateNewFuturePath();
	}

	protected virtual void DoPeepMovement()
	{
		if (GameManager.instance.IsGamePaused())
			return;
		if (!isAlive)
			return; // We are dead so don't do anything

		// Check if we are doing an attack
		if (!IsReadyToMove())
			return;

		// When the mover has nowhere to go, a new path is requested only once the pathfinder
		// allows it.
		if (myMover.IsReadyToMove())
		{
			AdjustAnimationSpeed();

			// Do our speed increase toward the max speed over time
			myMover.UpdateCurrentSpeed();

			// Do our Movement
			myMover.DoMovement();
		}
		else if (null != myMoverPathfinder && myMoverPathfinder.IsReadyForNewAutoPath())
		{
			CalculateNewFuturePath();
		}
	}

	protected virtual void UpdateDamageAllowedTimer()
	{
		// Run from FixedUpdate, yet it advances by Time.deltaTime, which Unity returns as the
		// fixed step there.
		if (timerDamageAllowed != null)
			timerDamageAllowed.Update(Time.deltaTime);
	}

	protected virtual void PlayDieFX(int deathType)
	{
		if (fxDeaths != null && deathType >= 0 && deathType < fxDeaths.Length)
			BasicEffect.PlayEffect(gameObject, fxDeaths[deathType]);
		
		if (null != myBoneAnimation && animNameDeaths != null && deathType >= 0 && deathType < animNameDeaths.Length && animNameDeaths[deathType].Length > 0)
			myBoneAnimation.CrossFade(animNameDeaths[deathType], 0.1f, PlayMode.StopAll);
	}

	protected virtual void AdjustAnimationSpeed()
	{
		// Adjust the speed of animation in a linear way
		if (adjustAnimationWithMySpeed && myMover.minSpeed != 0.0f)
		{
			// Speed at the minimum plays at 1x; at twice the minimum, 2x.
			myBoneAnimation[animNameRun].speed = 1.0f + ((myMover.speed - myMover.minSpeed) / myMover.minSpeed);
		}
	}

	// Override this for states such as invincibility, etc. Can react upon return
	// TRUE is returned if the horse has no real touch effect
	protected virtual bool CheckInvincibleStates()
	{
		return false;
	}
}
