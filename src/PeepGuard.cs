/*
 * A Peep that attacks the horse when the horse enters a box around it. While the guard is alive
 * and the game is running, FixedUpdate searches for a target whenever no attack or cooldown is
 * under way. When it finds one it starts an attack, which stops the mover unless
 * movesWhileAttacking is set, turns toward the target and plays the stance or attack animation.
 * User triggers in the bone animation drive the rest: Attack Start plays effects and sends damage,
 * Attack Mid activates the super power, and Attack End finishes the attack, starts the cooldown
 * and deactivates the power. Effects it starts are tracked so Despawn can stop them, and the bear,
 * priest, police and helicopter tags choose extra messages on spawn, attack, death and despawn.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using SmoothMoves;

public class PeepGuard : Peep
{
    /// <summary>
    /// Tags of SmoothMoves user triggers placed in the guard's animations; OnAnimationTrigger
    /// compares each incoming trigger tag against these exact strings.
    /// </summary>
    protected const string animTriggerStanceEnd = "Stance End";
    protected const string animTriggerAttackStart = "Attack Start";
    protected const string animTriggerAttackMid = "Attack Mid";
    protected const string animTriggerAttackEnd = "Attack End";
    protected const string animTriggerStomp = "Stomp";

    /// <summary>
    /// If animNameStance is null or empty, StartAttack crossfades straight to animNameAttack and
    /// skips the stance.
    /// </summary>
    public string animNameStance = "Stance";
    public string animNameAttack = "Attack";

	public bool invincibleWhileAttacking;
	public bool movesWhileAttacking;
	/// <summary>
	/// Half-extents of a box around the guard, compared per axis with the absolute offset to the
	/// horse in FindTargetInRange.
	/// </summary>
	public Vector3 attackRange;
	public BasicEffect fxAttackStart;
	public BasicEffect fxAttackMid;
	public BasicEffect fxAttackEnd;
	public BasicEffect fxInvincible;
	public BasicEffect fxStomp;
	public SuperPower superAttack;
	
	public bool alwaysMoveTowardsHorse = false;

    [Header("Attacking")]
    public bool blocksPlayerMovement = true;
	public float damagePerAttack = 3.0f;
	public float timeBetweenAttacks = 3.0f;
	public bool attackDoesInstantDamage = true;
	public bool faceTargetAtStartOfAttack = true;
	public bool holdFacingUntilAttackDone = true;

	/// <summary>
	/// Effects started by this guard, kept so ClearPlayingFX can stop them on despawn; Start
	/// creates it if it is not already set.
	/// </summary>
	private List<BasicEffect> listPlayingFx;

    [Header("Gameplay")]
    public float propertyValue = 0.0f;

    private bool isAttacking = false;
	/// <summary>
	/// Non-null while cooling down after an attack; CanAttack returns true only after FixedUpdate
	/// has ticked it to elapsed and cleared it.
	/// </summary>
	protected Timer timerAttackCooldown = null;
	/// <summary>
	/// Object being attacked and receiver of the damage message; it stays set after an attack until
	/// a search finds nothing.
	/// </summary>
	protected GameObject targetToAttack = null;
	
	void Start()
	{
		if (null != myBoneAnimation)
		{
			// Routes every user trigger in the bone animation to OnAnimationTrigger, which drives
			// the attack phases.
			myBoneAnimation.RegisterUserTriggerDelegate(OnAnimationTrigger);
		}
		
		if (null != superAttack)
		{
			superAttack.Activate(false, true);
		}

		if (listPlayingFx == null)
		{
			listPlayingFx = new List<BasicEffect>();
		}
	}

    protected override void FixedUpdate ()
	{
		if (!GameManager.instance.IsGamePaused() && GameManager.instance.IsGameActive() && isAlive)
		{
			if (!IsAttacking() && CanAttack())
			{
				// Captured before the search, so the surprise burst fires only when the previous
				// search found nothing, not on each repeat attack against a target that stayed in
				// range.
				bool cachedLastTargetIsNull = (null == targetToAttack);

				targetToAttack = FindTargetInRange();
				
				if (null != targetToAttack)
				{
					if (cachedLastTargetIsNull && null != fxSurprise)
					{
						fxSurprise.Emit(1);
					}

					StartAttack();
				}
			}
			else if (null != timerAttackCooldown)
			{
				// Reached while attacking or cooling down, and only the cooldown ticks here;
				// because the whole block is skipped while paused, inactive or dead, the cooldown
				// halts too.
				timerAttackCooldown.Update(Time.deltaTime);
				
				if (timerAttackCooldown.GetIsElapsed())
				{
					timerAttackCooldown = null;
				}
			}
		}

		base.FixedUpdate();
	}

	protected override void OnEnable()
	{
        base.OnEnable();
		
		Messenger<bool>.AddListener(gameObject, MsgKeys.BlocksPlayer, OnBlocksPlayer);
	}

	protected override void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.BlocksPlayer, OnBlocksPlayer);

		base.OnDisable();
	}

	public float GetPropertyValue()
    {
        return propertyValue;
    }

	/// <summary>
	/// With movesWhileAttacking set the guard may move at any time; otherwise it is held for the
	/// whole attack.
	/// </summary>
	public override bool IsReadyToMove()
	{
		if (movesWhileAttacking)
		{
			return true;
		}

		return !IsAttacking();
	}

	public override bool IsAttacking()
	{
		return isAttacking;
	}

	public override void Despawn()
	{
		if (null != mySpawnable)
		{
			mySpawnable.Despawn();
		}

        if (null != myBoneAnimation)
        {
            myBoneAnimation.Stop();
        }
		
		// Stops and destroys only effects that are still playing, then empties the list, which
		// also drops references to finished ones.
		ClearPlayingFX();

		listPlayingFx.Clear();
		
		if (gameObject.HasTag("bear"))
		{
			PeepGuard self = this;
			Messenger<PeepGuard>.BroadcastToAllListeners(MsgKeys.BearDespawned, ref self);
		}
		else if (gameObject.HasTag("priest"))
		{
			// Resets the soul drift override and sends a null-target PriestAttack, the same
			// release FinishAttack sends, so the override set in StartAttack does not outlive the
			// priest.
			GameObject noTarget = null;
			Soul.driftTargetTransformOverride = null;
			Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.PriestAttack, ref noTarget);
		}
	}

    public override void Die()
    {
		// Sends a tag-specific death message before base.Die; only the first matching tag is used,
		// checked in the order police, bear, priest, helicopter.
		if (gameObject.HasTag("police"))
		{
			PeepGuard self = this;
			Messenger<PeepGuard>.BroadcastToAllListeners(MsgKeys.PoliceDied, ref self);
		}
		else if (gameObject.HasTag("bear"))
		{
			PeepGuard self = this;
			Messenger<PeepGuard>.BroadcastToAllListeners(MsgKeys.BearDied, ref self);
		}
		else if (gameObject.HasTag("priest"))
		{
			GameObject noTarget = null;
			Soul.driftTargetTransformOverride = null;
			Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.PriestAttack, ref noTarget);
			PeepGuard self = this;
			Messenger<PeepGuard>.BroadcastToAllListeners(MsgKeys.PriestDied, ref self);

			MasterAudio.PlaySound3DAtTransformAndForget("Priest Death", transform);
		}
		else if (gameObject.HasTag("helicopter"))
		{
			PeepGuard self = this;
			Messenger<PeepGuard>.BroadcastToAllListeners(MsgKeys.HelicopterDied, ref self);
		}

		// Turns off the super power in case death came while it was active after Attack Mid.
		if (null != superAttack)
		{
			superAttack.Activate(false, false);
		}

        base.Die();
    }
	
	private void ClearPlayingFX()
	{
		foreach (var playingEffect in listPlayingFx)
		{
			if (playingEffect != null && playingEffect.GetIsPlaying())
			{
				BasicEffect.StopEffect(playingEffect);
				playingEffect.Destroy();
			}
		}
	}
	
	public override void OnSpawn()
	{
		// Clears attack state and mover overrides, so the guard begins idle and can attack on its
		// first eligible FixedUpdate.
		isAttacking = false;
		timerAttackCooldown = null;
		targetToAttack = null;
		
		myMover.isReadyToMove = true;
		myMover.forceFaceTargetObject = false;
		myMover.holdCurrentFacing = false;
		myMover.ResetAcceleration();

		// Aims the mover at the horse from the outset, before any attack sets a target.
		if (alwaysMoveTowardsHorse && null != Horse.instance)
		{
			myMover.targetObject = Horse.instance.gameObject;
		}

		if (gameObject.HasTag("bear"))
		{
			PeepGuard self = this;
			Messenger<PeepGuard>.BroadcastToAllListeners(MsgKeys.BearSpawned, ref self);
		}
		
		base.OnSpawn();
	}

	public void OnBlocksPlayer(ref bool doesBlockPlayer)
	{
		// Answers a BlocksPlayer query sent to this object by writing into the caller's ref
		// argument.
		doesBlockPlayer = blocksPlayerMovement;
	}

	public virtual void OnAnimationTrigger(UserTriggerEvent triggerEvent)
	{
		if (triggerEvent.tag == animTriggerStanceEnd)
		{
			myBoneAnimation.CrossFade(animNameAttack, 0.25f, PlayMode.StopAll);
		}
		else if (triggerEvent.tag == animTriggerAttackStart)
        {
            PlayAttackStartFX(triggerEvent.boneTransform.gameObject);
        }
		else if (triggerEvent.tag == animTriggerAttackMid)
        {
            PlayAttackMidFX(triggerEvent.boneTransform.gameObject);
        }
		else if (triggerEvent.tag == animTriggerAttackEnd)
        {
            // FinishAttack runs before the end effects, so the cooldown has already started and
            // the crossfade back to running has begun when the end effect plays.
            FinishAttack();
            PlayAttackEndFX(triggerEvent.boneTransform.gameObject);
        }
		else if (triggerEvent.tag == animTriggerStomp)
        {
            PlayStompFX(triggerEvent.boneTransform.gameObject);
        }
    }
	
	protected override void OnEndGame()
	{
		if (null != superAttack)
		{
			superAttack.Activate(false, false);
		}
		
		base.OnEndGame();
	}
	
	protected virtual bool CanAttack()
	{
		return null == timerAttackCooldown;
	}
	
	/// <summary>
	/// Box test on the absolute per-axis offsets to Horse.instance, which must be set. With the
	/// guard at (0,0,0), the horse at (3,1,0) and attackRange (4,2,1), the offsets 3≤4, 1≤2 and 0≤1
	/// all pass, so the horse is returned; a horse at (5,0,0) fails on x and null is returned.
	/// </summary>
	protected virtual GameObject FindTargetInRange()
	{
		Vector3 distance;
		
		distance.x = Mathf.Abs(Horse.instance.transform.position.x - transform.position.x);
		distance.y = Mathf.Abs(Horse.instance.transform.position.y - transform.position.y);
		distance.z = Mathf.Abs(Horse.instance.transform.position.z - transform.position.z);

		if (distance.x <= attackRange.x && distance.y <= attackRange.y && distance.z <= attackRange.z)
		{
			return Horse.instance.gameObject;
		}

		return null;
	}
	
	protected virtual void StartAttack()
	{
		isAttacking = true;

		// Holding the mover keeps the guard in place during the attack; FinishAttack releases it
		// under the same condition.
		if (!movesWhileAttacking)
		{
			myMover.isReadyToMove = false;
        	myMover.ResetAcceleration();
		}
		
		myMover.targetObject = targetToAttack;
		// The path is recomputed after the mover's target changes to the attack target.
		CalculateNewFuturePath();
		
		// FlipObjectsIfNeeded is called after facing is forced and before holdCurrentFacing is
		// set, so any flip toward the target happens before the facing can be frozen.
		myMover.forceFaceTargetObject = faceTargetAtStartOfAttack;
		myMover.FlipObjectsIfNeeded();
		myMover.holdCurrentFacing = holdFacingUntilAttackDone;
		
		if (null != myBoneAnimation)
		{
			// When a stance is named it plays first, and its Stance End trigger later crossfades
			// to the attack animation.
			if (animNameStance != null && animNameStance.Length > 0)
			{
                myBoneAnimation.CrossFade(animNameStance, 0.25f, PlayMode.StopAll);
			}
			else
			{
                myBoneAnimation.CrossFade(animNameAttack, 0.25f, PlayMode.StopAll);
			}
		}

		if (gameObject.HasTag("priest"))
		{
			// Priests set the soul drift override to their own transform and announce themselves
			// through PriestAttack; FinishAttack, Die and Despawn undo both.
			GameObject gameObjectRef = gameObject;
			Soul.driftTargetTransformOverride = gameObject.transform;
			Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.PriestAttack, ref gameObjectRef);
		}
	}
	
	protected virtual void FinishAttack()
	{
		isAttacking = false;

		if (!movesWhileAttacking)
		{
			myMover.isReadyToMove = true;
		}

		myMover.forceFaceTargetObject = false;
		myMover.holdCurrentFacing = false;

		// The next attack waits timeBetweenAttacks seconds of running FixedUpdate time; with the
		// default 3.0, the guard can attack again about 3 seconds after the attack ends.
		timerAttackCooldown = new Timer(timeBetweenAttacks);

        // Skipped when dead, so a dead guard is not switched back to the run animation.
        if (null != myBoneAnimation && isAlive)
        {
            myBoneAnimation.CrossFade(animNameRun, 0.25f, PlayMode.StopAll);
        }

		if (gameObject.HasTag("priest"))
		{
			GameObject noTarget = null;
			Soul.driftTargetTransformOverride = null;
			Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.PriestAttack, ref noTarget);
		}
	}
	
	protected virtual void PlayAttackStartFX(GameObject sourceObject)
	{
		if (null != fxAttackStart)
		{
			listPlayingFx.Add(BasicEffect.PlayEffect(sourceObject, fxAttackStart));
		}
		
		// Damage goes to the target by ref at the Attack Start trigger; when this flag is off, no
		// damage is sent here.
		if (attackDoesInstantDamage)
		{
			Messenger<float>.Broadcast(targetToAttack, MsgKeys.AttackDamage, ref damagePerAttack);
		}
	}

	protected virtual void PlayAttackMidFX(GameObject sourceObject)
	{
		if (null != fxAttackMid)
		{
			listPlayingFx.Add(BasicEffect.PlayEffect(sourceObject, fxAttackMid));
		}

		// The super power stays active from the Attack Mid trigger until Attack End, death or game
		// end turns it off.
		if (null != superAttack)
		{
			superAttack.Activate(true, false);
		}
	}

	protected virtual void PlayAttackEndFX(GameObject sourceObject)
	{
		if (null != fxAttackEnd)
		{
			listPlayingFx.Add(BasicEffect.PlayEffect(sourceObject, fxAttackEnd));
		}

		if (null != superAttack)
		{
			superAttack.Activate(false, false);
		}
	}

	protected virtual void PlayStompFX(GameObject sourceObject)
	{
		if (null != fxStomp)
		{
			listPlayingFx.Add(BasicEffect.PlayEffect(sourceObject, fxStomp));
		}
	}

	protected override bool CheckInvincibleStates()
	{
		
		// Each call made while attacking plays and stores another invincibility effect, so one
		// attack can add several entries.
		if (IsAttacking() && invincibleWhileAttacking)
		{
			if (null != fxInvincible)
			{
				listPlayingFx.Add(BasicEffect.PlayEffect(gameObject, fxInvincible));
			}
			
			return true;
		}

		return false;
    }
}
