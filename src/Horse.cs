/*
 * Drives the player's horse as a state machine whose state methods each handle ENTER, UPDATE and
 * EXIT events. Evil power drains every frame while Idle, Galloping or RearingUp, is refilled by
 * souls its mouth consumes, and sends the horse to OutOfEvil when it reaches zero. Void power
 * comes from voided city blocks and lets swipes in a similar direction stack, which raises the
 * mover's speed factor. Game events arrive through Messenger listeners registered in OnEnable, and
 * touch input arrives through the swipe and double-tap handlers. init() must run first to find the
 * target object, place the horse and enter Dormant; the StartGamePhase2 message then resets the
 * power values and hands control to the player.
 */
using UnityEngine;
using SmoothMoves;
using DarkTonic.MasterAudio;

public class Horse : StateMachine
{
    /// <summary>
    /// Set in Awake, so with several horses the last one awakened is the one referenced.
    /// </summary>
    static public Horse instance;

    /// <summary>
    /// Seconds between damage hits from hostile triggers. TakeDamageFrom also multiplies a
    /// per-second damage rate by it, so 5 per second with 0.1 here costs 0.5 evil per hit.
    /// </summary>
    [Header("Gameplay")] public float timeBeforeDamageAllowedAgain = 0.1f;
    /// <summary>
    /// Seconds within which the next soul must be eaten to raise the multiplier; once the timer
    /// elapses without one, UpdateTimers resets the multiplier.
    /// </summary>
    public float timeToIncrementSoulBonus = 2f;            

    /// <summary>
    /// Multiplies each consumed soul's evil value; its inspector value is captured in Awake as both
    /// the lower bound and the reset value.
    /// </summary>
    public float soulConsumeBonusMultiplier = 1f;               
    public float soulConsumeBonusMultiplierMaxValue = 5f;

    [Header("Parts")] public SuperPower myEyeLaser;
    public GameObject myMouth;
    public DirectionArrow directionArrow;

    public GameObject destructionAura;

    private float soulConsumeBonusMultiplierOriginalValue;

    /// <summary>
    /// Null until the first hit and again after game over, which lets the next contact hurt at
    /// once.
    /// </summary>
    private Timer timerDamageAllowed;                          // Ensures horse can't lose cumulative health from all overlapping antiHorse triggers
    private Timer timerSoulConsumeBonus;                      // Increments score multiplication value after reeling in certain amount of souls

    [Header("Evil Status")] public float maxEvilPower = 100f;
    /// <summary>
    /// Kept within 0 to maxEvilPower; reset() refills it to the maximum.
    /// </summary>
    public float evilPowerCurrent = 100f;
    public float evilDrainIncreasePerSecond = 0.1f;
    public float evilDrainStartingValue = 1f;                   // The baseline amount for evilDrain

    public float evilDrainMovementFactor = 1f;               // While Galloping, multiply evilDrain * (speedFactor - 1) * evilDrainMovementFactor
    public float evilDrainSpeedFactor = 1f;                     // The speed multiplier when Galloping

    public float maxEvilDrainPerSecond = 20f;

    /// <summary>
    /// Recorded by each state's EXIT handler except StatePaused's, so unpausing returns to the
    /// state that was active when the pause began.
    /// </summary>
    private StateMachine.State stateToResumeAfterPausing;
    private bool pauseCollisionParticlePlaying = false;
    private bool pauseCoinParticlePlaying = false;
    private bool pauseGroundParticlePlaying = false;
    private float coinMagnetScrollSpeed;

    public BasicEffect fxDamageTaken;
    public int damagePerSecond = 1;

    private float evilDrainPerSecond;                       // How quickly evil drains from the horse while exhibiting behaviour
    /// <summary>
    /// Recomputed only in SubtractEvilPower, which runs every frame in the draining states, so
    /// gains from souls show up on the next drain.
    /// </summary>
    private float evilPowerAsPercentOfMax = 0f;         // Based upon above variables, used for keeping UI representation up-to-date
    private float evilPowerGenerated = 0f;

    /// <summary>
    /// Set to zero by reset() and raised only through OnCityBlockVoided; stacking swipes needs it
    /// above zero.
    /// </summary>
    public float voidPowerCurrent = 0f;
    public float voidDrainStartingValue = 0f;
    [Header("Void Power")] public float maxVoidPower = 10f;
    public float voidDrainMovementFactor = .1f;          // Multiply voidDrain * (speedFactor - 1) * voidDrainMovementFactor
    public float voidDrainSpeedFactor = 1f;                // The speed multiplier when Galloping
    public float maxVoidDrainPerSecond = 2f;

    private float voidDrainPerSecond;                   // How quickly Void Power dissolves while performing actions and movement
    private float voidPowerAsPercentOfMax = 0f;    

    [Header("Movement")] public bool accelerateOnStackedSwipes = true;
    /// <summary>
    /// Largest angle in degrees, as measured by Vector3.Angle, between consecutive swipe directions
    /// that still counts as stacking.
    /// </summary>
    public float toleranceStackedSwipes = 10f;
    /// <summary>
    /// Starts pointing left, so the first swipe stacks only if it is within the tolerance of (-1,
    /// 0, 0).
    /// </summary>
    Vector3 previousSwipeDirection = new Vector3(-1, 0, 0);

    /// <summary>
    /// Count of consecutive stacked swipes. It selects the hoof effect level and, while void power
    /// remains, the speed factor. It drops to zero on a stop, on a swipe outside the tolerance, or
    /// when void power runs out.
    /// </summary>
    private int stackedSwipes;

    public float minimumTimeBetweenGallopFX = 3f;

    public string animNameGallop = "Gallop";
    public string animNameStatueToStand = "Statue to Stand";
    public string animNameGallopToStatue = "Gallop to Statue";
    public string animNameStand = "Stand";
    public string animNameRearUp = "RearUp";

    public float delayForDeathFX = 3.1f;

    private Transform thisTransform;
    private bool isPlayerInControl = false;
    private float _curRotation;
    private MoverNearestNodeInDirection myMover;
    private GameObject targetDestinationObject;

    [Header("Animation & FX")] public bool adjustAnimationWithMySpeed;
    public BoneAnimation myBoneAnimation;
    public BasicEffect FX_HoofSpeedLevel0;
    public BasicEffect FX_HoofSpeedLevel1;
    public BasicEffect FX_HoofSpeedLevel2;
    public BasicEffect FX_HoofSpeedLevel3;
    public BasicEffect FX_HorseRunningOccasionals;

    public BasicEffect FX_HorseVaporize;
    public BasicEffect FX_HorseSpawn;

    /// <summary>
    /// Caches components, hooks animation user triggers so hoof and completion events reach
    /// OnAnimationTriggerEvent, and stores the starting soul multiplier.
    /// </summary>
    void Awake()
    {
        instance = this;

        thisTransform = transform;
        myMover = GetComponent<MoverNearestNodeInDirection>();

        if (null != myBoneAnimation)
            myBoneAnimation.RegisterUserTriggerDelegate(OnAnimationTriggerEvent);

        soulConsumeBonusMultiplierOriginalValue = soulConsumeBonusMultiplier;
    }

    void OnEnable()
    {
        // Listeners are registered per game object and removed one for one in OnDisable, so a
        // disabled horse ignores these messages.
        Messenger.AddListener(gameObject, MsgKeys.StartGamePhase2, OnStartGamePhase2);
        Messenger<bool>.AddListener(gameObject, MsgKeys.GamePaused, OnGamePaused);
        Messenger<float, Vector3, Transform>.AddListener(gameObject, MsgKeys.SoulConsumed, OnSoulConsumed);
        Messenger<float>.AddListener(gameObject, MsgKeys.AttackDamage, OnAttackDamage);
        Messenger<float, CityBlock>.AddListener(gameObject, MsgKeys.CityBlockVoided, OnCityBlockVoided);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.StartGamePhase2, OnStartGamePhase2);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GamePaused, OnGamePaused);
        Messenger<float, Vector3, Transform>.RemoveListener(gameObject, MsgKeys.SoulConsumed, OnSoulConsumed);
        Messenger<float>.RemoveListener(gameObject, MsgKeys.AttackDamage, OnAttackDamage);
        Messenger<float, CityBlock>.RemoveListener(gameObject, MsgKeys.CityBlockVoided, OnCityBlockVoided);
    }

    /// <summary>
    /// Also fed by HorseAura. Contacts count only while the player is in control. Anti-horse and
    /// guardian colliders must have a parent, because the damage query is sent to the parent's
    /// object.
    /// </summary>
    public void OnTriggerEnter( Collider other )
    {
        if (IsPlayerInControl())
        {
            if (Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerAntiHorse) || Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerGuardians))
            {
                // A null or elapsed timer means no hit is cooling down, so the contact does damage
                // at once. While inside, OnTriggerStay handles repeats through this timer.
                if (null == timerDamageAllowed || timerDamageAllowed.GetIsElapsed())
                {
                    TakeDamageFrom( other.transform.parent.gameObject );
                    timerDamageAllowed = new Timer( timeBeforeDamageAllowedAgain, false );
                }

                // The blocking check runs on each entry, even while damage is still cooling down.
                CheckIfMovementShouldStop( other.gameObject );
            }
        }
    }

    /// <summary>
    /// Repeats damage while inside an anti-horse trigger but not a guardian one, and only after
    /// OnTriggerEnter has created the timer. The timer advances only in UpdateTimers, so outside
    /// Idle, Galloping and RearingUp it does not elapse and no repeat damage lands.
    /// </summary>
    public void OnTriggerStay( Collider other )
    {
        if (IsPlayerInControl())
        {
            if (Utilities.IsInLayerMask(other.gameObject, GameManager.instance.layerAntiHorse) && null != timerDamageAllowed && timerDamageAllowed.GetIsElapsed())
            {
                TakeDamageFrom( other.transform.parent.gameObject );
                if (null != timerDamageAllowed)
                    timerDamageAllowed.Reset();
            }
        }
    }

    /// <summary>
    /// Resets before granting control, so the first contact works on refilled evil power. The state
    /// is not changed here; the horse leaves Dormant when the statue animation fires its completion
    /// event.
    /// </summary>
    public void OnStartGamePhase2()
    {
        reset();

        isPlayerInControl = true;

        BasicEffect.PlayEffect( gameObject, FX_HorseSpawn, transform.position );
    }

    void OnGamePaused( ref bool paused )
    {
        if (paused)
            ChangeState( StatePaused );
        else
            ChangeState( stateToResumeAfterPausing );
    }

    /// <summary>
    /// Removing control stops trigger damage and StopMoving; clearing the timer lets the first
    /// contact in a later game hurt at once.
    /// </summary>
    public void OnGameOver(GameOverType gameOverType)
    {
        isPlayerInControl    = false;
        timerDamageAllowed   = null;

        // deactivate all powerups currently activated
        activatePowerUp(PowerUpManager.instance.getActivePowerUp(), false);

        // The effect's offset is mirrored on x when facing left, so an offset of (2, 1, 0) becomes
        // (-2, 1, 0).
        Vector3 fxPosition = transform.position;
        Vector3 fxOffset = FX_HorseVaporize.m_PlayAtPosition;
        if (IsFacingLeft()) 
            fxOffset.x *= -1;
        fxPosition += fxOffset;

        BasicEffect.PlayEffect(gameObject, FX_HorseVaporize, fxPosition, true);
    }
        
    /// <summary>
    /// Handles user trigger tags placed in the bone animations. Hoof strikes pick the effect by
    /// stackedSwipes: 0, 1 and 2 map to their own levels, and 3 or more use level 3. The rear-up
    /// and statue-to-stand completions both return the horse to Idle.
    /// </summary>
    public void OnAnimationTriggerEvent( UserTriggerEvent triggerEvent )
    {
        if (triggerEvent.tag.Equals("Hoof-Ground"))
        {
            BasicEffect fx = null;
            switch (stackedSwipes)
            {
                case 0:           fx = FX_HoofSpeedLevel0;           break;
                case 1:           fx = FX_HoofSpeedLevel1;           break;
                case 2:           fx = FX_HoofSpeedLevel2;           break;
                default:          fx = FX_HoofSpeedLevel3;           break;
            }

            if (null != fx)
                BasicEffect.PlayEffect(gameObject, fx, true, triggerEvent.boneTransform.position);

            MasterAudio.PlaySound3DAtTransformAndForget("Horse Hooves", thisTransform, 1f, null, 0f, null, null);
        }
        else if (triggerEvent.tag.Equals("RearUp-Complete"))
        {
            MasterAudio.PlaySound3DAtTransformAndForget("Horse Hooves", thisTransform, 1f, null, 0f, null, null);
            ChangeState( StateIdle );
        }
        else if (triggerEvent.tag.Equals("StatueToStand-Complete"))
        {
            ChangeState( StateIdle );
        }
    }

    public void OnDoubleTap( HedgehogTeam.EasyTouch.Gesture gesture )
    {
        RearUp();
    }

    public void OnStartSettingPreferredDirection()
    {
        if (null != directionArrow)
            directionArrow.Activate(true, stackedSwipes);
    }

    /// <summary>
    /// Called as the swipe moves. Once swipes are stacked, drifting past the tolerance mid-swipe
    /// resets the stack at once rather than waiting for the swipe to end.
    /// </summary>
    public void OnSetPreferredDirection()
    {
        if (null != myMover)
        {
            myMover.OnSetPreferredDirection();

            if (stackedSwipes > 0)
                CheckStackedSwipeTolerance( myMover.GetPreferredDirection() );
        }
        
        // Relies on init() having found the TargetDestination object.
        if (null != directionArrow)    directionArrow.transform.LookAt( targetDestinationObject.transform );
    }

    /// <summary>
    /// With tolerance 10 and a previous direction of (-1, 0, 0), a new direction 30 degrees away
    /// drops the stack to zero and recomputes speed and arrow intensity.
    /// </summary>
    void CheckStackedSwipeTolerance( Vector3 newDirection )
    {
        if (Vector3.Angle( previousSwipeDirection, newDirection) > toleranceStackedSwipes)
        {
            stackedSwipes = 0;
            CalculateSpeedFactors();
            if (null != directionArrow)   directionArrow.SetIntensityLevel(stackedSwipes);
        }
    }

    /// <summary>
    /// At swipe end the stack grows only if the direction stays within tolerance of the last swipe
    /// and void power remains. For example, three leftward swipes with void power give 1, 2, then
    /// 3. The new direction then becomes the reference for the next swipe.
    /// </summary>
    public void OnDoneSettingPreferredDirection()
    {
        if (null != myMover)
        {
            Vector3 newDestination = myMover.GetPreferredDirection();

            if (Vector3.Angle( previousSwipeDirection, newDestination ) <= toleranceStackedSwipes && voidPowerCurrent > 0)
            {
                stackedSwipes++;
            }
            else
            {
                stackedSwipes = 0;
            }

            CalculateSpeedFactors();
            previousSwipeDirection = newDestination;
        }
        if (null != directionArrow)    directionArrow.Activate(false, stackedSwipes);
    }

    /// <summary>
    /// Only souls eaten by this horse's mouth count. The first soul only starts the bonus timer.
    /// Each later soul before it elapses raises the multiplier first and restarts the timer, so
    /// with start 1 and max 5, quick souls are worth 1, 2, 3, 4, 5, 5 times their value.
    /// </summary>
    public void OnSoulConsumed( ref float evilValue, ref Vector3 soulPosition, ref Transform consumingTransform )
    {
        if (consumingTransform == myMouth.transform)
        {
            // update and adjust consume incremental bonus multiplier

            if (null == timerSoulConsumeBonus) 
            {
                timerSoulConsumeBonus = new Timer( timeToIncrementSoulBonus, false );
            }
            else
            {
                IncrementSoulConsumeBonus( soulPosition );

                timerSoulConsumeBonus.Reset();
            }

            // Add adjusted value to evil power

            float adjustedValue = evilValue * soulConsumeBonusMultiplier;
            // A soul worth 10 at multiplier 3 adds 30, and the total is then clamped to
            // maxEvilPower.
            evilPowerCurrent += adjustedValue;
            evilPowerGenerated += adjustedValue;
            evilPowerCurrent = Mathf.Clamp(evilPowerCurrent, 0f, maxEvilPower);

            DataManager.instance.addToScoreSouls(1);
            AchievementsManager.instance.CheckAchievementSoulGlow();
        }
    }

    /// <summary>
    /// Converts voided surface area into void power by a fixed scale, so an area of 4000 adds about
    /// 0.99. If void power is still zero afterwards, the void panel is closed.
    /// </summary>
    void OnCityBlockVoided( ref float surfaceArea, ref CityBlock block )
    {
        float voidValue = surfaceArea * 2.471055e-4f;

        AdjustVoidPower( voidValue );

        if (GetVoidPowerCurrent() <= 0)
            GUIManager.instance.ClosePanel(GUIManager.instance.panelOfVoid.gameObject);
    }

    public float GetEvilPowerAsPercentOfMax()
    {
        return evilPowerAsPercentOfMax;
    }

    public float GetEvilPowerCurrent()
    {
        return evilPowerCurrent;
    }

    /// <summary>
    /// Per-frame drain: the per-second rate times the frame's delta time.
    /// </summary>
    void DrainEvil()
    {
        SubtractEvilPower( GetCurrentEvilDrainPerSecond() * Time.deltaTime );
    }

    /// <summary>
    /// While galloping, the drain rises by evilDrainMovementFactor times twice the amount the speed
    /// factor exceeds 1: base 1, factor 1 and speed factor 1.5 give 2 per second. The result is
    /// clamped to 0 to maxEvilDrainPerSecond.
    /// </summary>
    float GetCurrentEvilDrainPerSecond()
    {
        if (IsState(StateGalloping))
        {
            return Mathf.Clamp( evilDrainPerSecond + (evilDrainMovementFactor * ((evilDrainSpeedFactor - 1) * 2f)), 0f, maxEvilDrainPerSecond ); 
        }
        else
        {
            return Mathf.Clamp( evilDrainPerSecond, 0f, maxEvilDrainPerSecond );
        }
    }

    /// <summary>
    /// Shared by trigger damage and the AttackDamage message; the amount is rebroadcast as
    /// PlayerDamaged after it is subtracted.
    /// </summary>
    void OnAttackDamage( ref float damageAmount )
    {
        SubtractEvilPower( damageAmount );

        Messenger<float>.BroadcastToAllListeners( MsgKeys.PlayerDamaged, ref damageAmount );

        if (null != fxDamageTaken)
            BasicEffect.PlayEffect(gameObject, fxDamageTaken, true);
    }

    /// <summary>
    /// Returning early at zero keeps StateOutOfEvil from being entered again by later drains or
    /// hits. God mode skips the subtraction but still refreshes the percentage, e.g. 25 of 100
    /// gives 0.25.
    /// </summary>
    void SubtractEvilPower( float amount )
    {
        if (evilPowerCurrent <= 0f)     return;

        if (!DebugManager.instance.IsGodMode())
        {
            evilPowerCurrent -= amount;
            evilPowerCurrent = Mathf.Clamp(evilPowerCurrent, 0f, maxEvilPower);
        }

        evilPowerAsPercentOfMax = evilPowerCurrent / maxEvilPower;

        if (evilPowerCurrent <= 0f)
        {
            ChangeState(StateOutOfEvil);
        }
    }

    /// <summary>
    /// Asks the damaging object for its per-second damage through GetDamagePerSecond; if nothing
    /// changes it, the default of 1 is used. Scaling by the cooldown keeps close to the per-second
    /// rate when hits land once per cooldown: 10 per second and 0.1 give 1 per hit.
    /// </summary>
    void TakeDamageFrom( GameObject damagingObject )
    {
        float damageAmountPerSecond = 1;

        Messenger<float>.Broadcast( damagingObject, MsgKeys.GetDamagePerSecond, ref damageAmountPerSecond );

        // ensures damage isn't too big
        damageAmountPerSecond *= timeBeforeDamageAllowedAgain;      

        OnAttackDamage( ref damageAmountPerSecond );
    }

    void IncrementSoulConsumeBonus( Vector3 soulPosition )
    {
        // Clamped between the starting value and the maximum before listeners are told the new
        // value.
        soulConsumeBonusMultiplier ++;
        soulConsumeBonusMultiplier = Mathf.Clamp(soulConsumeBonusMultiplier, soulConsumeBonusMultiplierOriginalValue, soulConsumeBonusMultiplierMaxValue);

        Messenger<float, Vector3>.BroadcastToAllListeners( MsgKeys.SoulConsumeBonusIncremented, ref soulConsumeBonusMultiplier, ref soulPosition );
    }

    /// <summary>
    /// Called when the bonus timer elapses; listeners hear the reset.
    /// </summary>
    void ResetSoulConsumeBonus()
    {
        soulConsumeBonusMultiplier = soulConsumeBonusMultiplierOriginalValue;

        Messenger.BroadcastToAllListeners( MsgKeys.SoulConsumeBonusReset );
    }

    public float GetVoidPowerAsPercentOfMax()
    {
        return voidPowerAsPercentOfMax;
    }

    public float GetVoidPowerCurrent()
    {
        return voidPowerCurrent;
    }

    /// <summary>
    /// Positive amounts add and negative amounts drain, clamped to 0 to maxVoidPower. Any call that
    /// leaves void power at zero broadcasts exhaustion and drops the swipe stack, which returns the
    /// speed factor to 1.
    /// </summary>
    void AdjustVoidPower( float amount )
    {
        voidPowerCurrent += amount;
        voidPowerCurrent = Mathf.Clamp(voidPowerCurrent, 0f, maxVoidPower);
        voidPowerAsPercentOfMax = voidPowerCurrent / maxVoidPower;

        if (voidPowerCurrent <= 0f)
        {
            Messenger.BroadcastToAllListeners( MsgKeys.VoidPowerExhausted );

            stackedSwipes = 0;
            CalculateSpeedFactors();
        }
    }

    void DrainVoid()
    {
        // Skipping the drain at zero means draining broadcasts exhaustion once rather than every
        // frame.
        if (voidPowerCurrent > 0f)
            AdjustVoidPower( -GetCurrentVoidDrainPerSecond() * Time.deltaTime );
    }

    /// <summary>
    /// Same shape as the evil drain but uses voidDrainSpeedFactor, which CalculateSpeedFactors
    /// keeps current: two stacks give 1.66, so a movement factor of 0.1 adds 0.132 per second.
    /// </summary>
    float GetCurrentVoidDrainPerSecond()
    {
        if (IsState(StateGalloping))
        {
            return Mathf.Clamp(voidDrainPerSecond + (voidDrainMovementFactor * ((voidDrainSpeedFactor - 1f) * 2f)), 0f, maxVoidDrainPerSecond);
        }
        else
        {
            return Mathf.Clamp(voidDrainPerSecond, 0f, maxVoidDrainPerSecond);
        }
    }

    public bool IsPlayerInControl()
    {
        return isPlayerInControl;
    }

    /// <summary>
    /// A bone animation turned to a positive yaw, such as 180 degrees, counts as facing left; with
    /// no animation the horse counts as facing right.
    /// </summary>
    public bool IsFacingLeft()
    {
        if (null == myBoneAnimation)     return false;

        return myBoneAnimation.transform.rotation.eulerAngles.y > 0f;
    }

    public bool IsFacingRight()
    {
        return !IsFacingLeft();
    }

    /// <summary>
    /// Uses a debug spawn point when one is set, otherwise a random road node, then stops the mover
    /// so the horse does not set off from there.
    /// </summary>
    void MoveToStartPosition()
    {
        if (DebugManager.instance.IsSpawningAtSpecificPosition())
            thisTransform.position = DebugManager.instance.GetSpawnPosition();
        else
            thisTransform.position = Roads.instance.GetRandomNodePosition();
        
        thisTransform.localRotation = Quaternion.AngleAxis(_curRotation, Vector3.forward);
        myMover.StopMoving();
    }

    /// <summary>
    /// Passing false keeps the horse in RearingUp instead of Idle; the RearUp-Complete animation
    /// event later returns it to Idle.
    /// </summary>
    public void RearUp()
    {
        MasterAudio.PlaySound3DAtTransformAndForget("Rear Up", thisTransform, 1f, null, 0f, null, null);
        ChangeState( StateRearingUp );

        StopMoving(false);
    }

    /// <summary>
    /// Does nothing unless the player is in control. Dropping the stack resets the speed factor to
    /// 1 before the mover is stopped.
    /// </summary>
    public void StopMoving( bool idleImmediately = true )
    {
        if (IsPlayerInControl())
        {
            // Clears any previously stacked directional swipes on call to stop moving

            stackedSwipes = 0;
            CalculateSpeedFactors();

            if (null != myMover)
                myMover.StopMoving();

            if (idleImmediately)
                ChangeState(StateIdle);
        }
    }

    /// <summary>
    /// Each stacked swipe adds 0.33 to the speed factor while void power remains, up to 2: one
    /// stack gives 1.33, three give 1.99, four or more give 2. Without void power the factor is 1.
    /// The value feeds both the mover and the void drain.
    /// </summary>
    void CalculateSpeedFactors()
    {
        float newSpeedFactor = 1f;

        if (voidPowerCurrent > 0)
            newSpeedFactor = Mathf.Clamp(1 + 0.33f * stackedSwipes, 1f, 2f);

        voidDrainSpeedFactor = newSpeedFactor;

        if (null != myMover)
        {
            myMover.speedFactor = newSpeedFactor;
            AdjustAnimationSpeed();
        }
    }

    /// <summary>
    /// The gallop plays at the ratio of effective speed to minSpeed: speed 20, factor 1.33 and
    /// minSpeed 10 give 2.66. The zero check avoids dividing by zero.
    /// </summary>
    void AdjustAnimationSpeed()
    {
        if (adjustAnimationWithMySpeed && myMover.minSpeed != 0f)
        {
            myBoneAnimation[animNameGallop].speed = 1 + (myMover.speed * myMover.speedFactor - myMover.minSpeed) / myMover.minSpeed;
        }
    }

    /// <summary>
    /// Start-of-game statue pose with no drain or timers; the StatueToStand-Complete animation
    /// event moves it on to Idle.
    /// </summary>
    public void StateDormant( StateEvent evt ) 
    {
        switch (evt)
        {
            case StateEvent.ENTER:
                {
                    if (DebugManager.instance.debugMode)  Debug.Log("StateDormant");

                    if (null != myEyeLaser)    myEyeLaser.Activate(false);

                    if (null != myBoneAnimation)
                        myBoneAnimation.Play(animNameStatueToStand, PlayMode.StopAll);

                    break;
                }
            case StateEvent.UPDATE:
                {
                    break;
                }
            case StateEvent.EXIT:
                {
                    stateToResumeAfterPausing = StateDormant;
                    break;
                }
        }
    }

    /// <summary>
    /// Drains power and advances timers each frame, and begins galloping once the mover reports it
    /// is ready and not stopped.
    /// </summary>
    public void StateIdle( StateEvent evt ) 
    {
        switch (evt)
        {
            case StateEvent.ENTER:
                {
                    if (DebugManager.instance.debugMode) Debug.Log("StateIdle");

                    if (null != myEyeLaser)     myEyeLaser.Activate(false);

                    if (null != myBoneAnimation)
                        myBoneAnimation.CrossFade(animNameStand, 0.5f, PlayMode.StopAll);

                    break;
                }
            case StateEvent.UPDATE:
                {
                    DrainEvil();
                    DrainVoid();
                    UpdateTimers();

                    if (null != myMover && myMover.IsReadyToMove())
                        ChangeState(StateGalloping);
                    break;
                }
            case StateEvent.EXIT:
                {
                    stateToResumeAfterPausing = StateIdle;
                    break;
                }
        }
    }

    /// <summary>
    /// Moves the horse itself each frame through the mover, after updating the mover's accelerating
    /// speed, while draining power and advancing timers.
    /// </summary>
    public void StateGalloping( StateEvent evt ) 
    {
        switch (evt)
        {
            case StateEvent.ENTER:
                {
                    if (DebugManager.instance.debugMode) Debug.Log("StateGalloping");

                    if (null != myEyeLaser)    myEyeLaser.Activate(true);

                    if (null != myBoneAnimation)
                        myBoneAnimation.CrossFade(animNameGallop, 0.5f, PlayMode.StopAll);

                    break;
                }
            case StateEvent.UPDATE:
                {
                    DrainEvil();
                    DrainVoid();
                    UpdateTimers();

                    if (myMover.IsReadyToMove())
                    {
                        myMover.UpdateCurrentSpeed();
                        myMover.DoMovement();
                    }
                    break;
                }
            case StateEvent.EXIT:
                {
                    stateToResumeAfterPausing = StateGalloping;
                    break;
                }
        }
    }

    /// <summary>
    /// Drains and advances timers but does not move; the rear-up animation event ends this state.
    /// </summary>
    public void StateRearingUp( StateEvent evt ) 
    {
        switch (evt)
        {
            case StateEvent.ENTER:
                {
                    if (DebugManager.instance.debugMode) Debug.Log("StateRearingUp");

                    if (null != myEyeLaser)    myEyeLaser.Activate(true);

                    if (null != myBoneAnimation)
                        myBoneAnimation.CrossFade(animNameRearUp, 0.5f, PlayMode.StopAll);

                    break;
                }
            case StateEvent.UPDATE:
                {
                    DrainEvil();
                    DrainVoid();
                    UpdateTimers();

                    break;
                }
            case StateEvent.EXIT:
                {
                    stateToResumeAfterPausing = StateRearingUp;
                    break;
                }
        }
    }

    /// <summary>
    /// Has no UPDATE case, so drains and timers stop. Entering stops the mover, plays the statue
    /// animation and tells the GameManager that evil power ran out.
    /// </summary>
    public void StateOutOfEvil(StateEvent evt) 
    {
        switch (evt)
        {
            case StateEvent.ENTER:
                {
                    if (DebugManager.instance.debugMode) Debug.Log("StateOutOfEvil");

                    if (null != myEyeLaser)    myEyeLaser.Activate(false);

                    StopMoving(false);

                    if (null != myBoneAnimation)
                        myBoneAnimation.CrossFade(animNameGallopToStatue, 0.5f, PlayMode.StopAll);

                    Messenger.Broadcast(GameManager.instance.gameObject, MsgKeys.OutOfEvilPower);
                    break;
                }
            case StateEvent.EXIT:
                {
                    stateToResumeAfterPausing = StateOutOfEvil;
                    break;
                }
        }
    }

    /// <summary>
    /// Freezes the bone animation. With no UPDATE case nothing drains, and EXIT leaves the resume
    /// state untouched so unpausing returns to the prior state.
    /// </summary>
    public void StatePaused(StateEvent evt) 
    {
        switch (evt)
        {
            case StateEvent.ENTER:
                {
                    if (DebugManager.instance.debugMode) Debug.Log("StatePaused");
   
                    if (null != myBoneAnimation)
                        myBoneAnimation.enabled = false;

                    break;
                }
            case StateEvent.EXIT:
                {
                    if (null != myBoneAnimation)
                        myBoneAnimation.enabled = true;
                    break;
                }
        }
    }

    /// <summary>
    /// Must run before swipes: it finds the TargetDestination object for the mover and the
    /// direction arrow, then places the horse and enters Dormant.
    /// </summary>
    public void init()
    {
        targetDestinationObject = GameObject.FindGameObjectWithTag( "TargetDestination" );
        myMover.targetObject = targetDestinationObject;

        if (null != myEyeLaser)   myEyeLaser.Activate(false, true);

        MoveToStartPosition();
        ChangeState(StateDormant);
    }

    /// <summary>
    /// Refills evil to its maximum, or to a debug fraction of it, restores the drain baselines and
    /// empties void power. Control is granted separately in OnStartGamePhase2.
    /// </summary>
    public void reset()
    {
        evilPowerGenerated = 0f;
        evilPowerCurrent = maxEvilPower;

        if (DebugManager.instance.IsDebugMode())
            evilPowerCurrent = DebugManager.instance.startingHorseEvilFactor * maxEvilPower;
        
        evilDrainPerSecond = evilDrainStartingValue;
        
        voidPowerCurrent = 0f;
        voidDrainPerSecond = voidDrainStartingValue;
    }

    public void activatePowerUp(PowerUpTypes powerUpType, bool activate)
    {
    }

    /// <summary>
    /// Only galloping counts as moving.
    /// </summary>
    public bool IsMoving()
    {
        if (IsState(StateGalloping))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Reads the distance from the Mover component, returning -1 when there is none.
    /// </summary>
    public float GetDistanceMoved()
    {
        Mover myMover = GetComponent<Mover>();

        if (null != myMover) 
            return myMover.GetDistanceMoved();

        return -1f;
    }

    /// <summary>
    /// Asks the colliding object through BlocksPlayer whether it blocks the horse. The flag stays
    /// false unless a listener sets it, and a blocker stops the horse and sends it to Idle.
    /// </summary>
    void CheckIfMovementShouldStop( GameObject collidingObject )
    {
        if (null == collidingObject)     return;

        bool stopsHorseMovement = false;

        Messenger<bool>.Broadcast(collidingObject, MsgKeys.BlocksPlayer, ref stopsHorseMovement);

        if (stopsHorseMovement)     StopMoving();
    }

    /// <summary>
    /// Runs only from the Idle, Galloping and RearingUp UPDATE handlers. When the soul timer
    /// elapses it is cleared, so the next soul starts the bonus sequence again with an unboosted
    /// soul.
    /// </summary>
    void UpdateTimers()
    {
        if (null != timerDamageAllowed)
            timerDamageAllowed.Update( Time.deltaTime );
        
        if (null != timerSoulConsumeBonus)
        {
            timerSoulConsumeBonus.Update( Time.deltaTime );

            if (timerSoulConsumeBonus.GetIsElapsed())
            {
                timerSoulConsumeBonus = null;
                ResetSoulConsumeBonus();
            }
        }
    }
}
