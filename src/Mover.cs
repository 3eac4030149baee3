/*
 * Moves a transform along a heading each physics step at speed times speedFactor, clamped to
 * minSpeed..maxSpeed, and adds up the distance travelled. CalculateHeading is empty here, so
 * subclasses supply the heading, and they may override movement and stopping. Speed can ramp from
 * minSpeed to maxSpeed over a timer driven by UpdateCurrentSpeed. FlipObjectsIfNeeded mirrors
 * objects and particle rotation to match the horizontal direction.
 */
using UnityEngine;

public class Mover : MonoBehaviour
{
    public GameObject targetObject;
    public Vector3 targetObjectOffset = Vector3.zero;
    public float distanceAwayFromTargetToAimFor = 100f;

    [Header("Speed and Acceleration")] public float speed = 30f;
    /// <summary>
    /// External multiplier on speed; the horse sets it from its stacked swipes.
    /// </summary>
    public float speedFactor = 1f;
    public float minSpeed = 10f;
    public float maxSpeed = 30f;
    public float timeToReachMaxAcceleration = 3f;

    public bool forceFaceTargetObject = false;
    public bool moveAwayFromTargetObject = false;
    public bool assignRandomSpeedOnAwake = false;

    public bool accelerateBetweenMinMaxSpeeds = false;

    public bool rotateAroundYOnDirectionChange = true;
    [Header("Direction Changes")] public GameObject[] objectsToFlip;
    public ParticleSystem[] fxToFlip;
    public bool holdCurrentFacing;
    private bool fxFlippedLeft;

    public bool isReadyToMove = false;
    /// <summary>
    /// Set by StopMoving; IsReadyToMove reports false while it is set.
    /// </summary>
    protected bool stopCommandIssued = false;

    protected Transform thisTransform;

    protected Timer timerAcceleration;


    protected Vector3 startPosition;
    protected float distanceMoved;

    public Vector3 headingToMoveTo = new Vector3(0, 0, 0);
    protected Vector3 targetPosition = Vector3.zero;

    protected virtual void Awake()
    {
        InitComponentAndVariableReferences();
    }

    protected virtual void FixedUpdate()
    {
        CalculateHeading();
        DoMovement();
    }

    public bool IsReadyToMove()
    {
        return isReadyToMove && !stopCommandIssued;
    }

    public Vector3 GetHeading()
    {
        return headingToMoveTo;
    }

    public float GetDistanceMoved()
    {
        return distanceMoved;
    }

    /// <summary>
    /// The clamp applies after the factor, so speed 20 with factor 1.33 moves at 26.6, but at speed
    /// 30 with max 30 any factor above 1 adds nothing. A zero heading normalizes to zero and moves
    /// nothing.
    /// </summary>
    public virtual void DoMovement()
    {
        Vector3 distVector = GetHeading();
        float adjustedSpeed = Mathf.Clamp(speed * speedFactor, minSpeed, maxSpeed);

        distVector = distVector.normalized * adjustedSpeed * Time.deltaTime;
        thisTransform.position += distVector;
        distanceMoved += distVector.magnitude;
    }

    public virtual void StopMoving()
    {
        stopCommandIssued = true;
    }

    /// <summary>
    /// Restarts the ramp when it is enabled and drops speed to minSpeed.
    /// </summary>
    public void ResetAcceleration()
    {
        if (accelerateBetweenMinMaxSpeeds)
        {
            timerAcceleration = new Timer(timeToReachMaxAcceleration, false);
        }

        speed = minSpeed;
    }

    public void UpdateCurrentSpeed()
    {
        // Updates ONLY our 'speed'. Together with 'speedFactor', which is separate, determines our 'currentSpeed' used in every frame

        if (accelerateBetweenMinMaxSpeeds && timerAcceleration != null)
        {
            timerAcceleration.Update(Time.deltaTime);

            // With min 10 and max 30, speed is 20 halfway through the ramp. Once the ramp has
            // elapsed the timer is dropped and speed stays at max until ResetAcceleration.
            if (timerAcceleration.GetIsElapsed())
            {
                speed = maxSpeed;
                timerAcceleration = null;
            }
            else
            {
                speed = Mathf.Lerp(minSpeed, maxSpeed, timerAcceleration.GetElapsedAsPercent());
            }
        }
    }

    public virtual void SetTargetObject(GameObject newTarget)
    {
        targetObject = newTarget;
    }

    public virtual float DetermineXDirection()
    {
        return headingToMoveTo.x;
    }

    protected virtual void InitComponentAndVariableReferences()
    {
        thisTransform = transform;
        distanceMoved = 0f;

        // When acceleration is also enabled, ResetAcceleration below replaces the random speed
        // with minSpeed.
        if (assignRandomSpeedOnAwake)
            speed = Random.Range(minSpeed, maxSpeed);

        if (accelerateBetweenMinMaxSpeeds)
        {
            ResetAcceleration();
        }
    }

    protected virtual void CalculateHeading()
    {

    }

    /// <summary>
    /// Acts only when rotation on direction change is enabled and facing is not held. Mathf.Sign
    /// returns 1 for zero, so a zero x direction counts as facing right. When objectsToFlip is
    /// null, the mover's own transform is changed instead.
    /// </summary>
    public virtual void FlipObjectsIfNeeded()
    {
        if (rotateAroundYOnDirectionChange && !holdCurrentFacing)
        {
            Quaternion newRotation;
            float currentYaw = 0f;

            // Change the rotation of our object around Y axis to facilitate mirroring image for left/right movement

            if (Mathf.Sign(DetermineXDirection()) < 0)
            {
                currentYaw = -180f;
            }

            if (objectsToFlip != null)
            {
                foreach (GameObject o in objectsToFlip)
                {
                    newRotation = o.transform.rotation;

                    newRotation.y = currentYaw;

                    o.transform.rotation = newRotation;
                }
            }
            else
            {
                newRotation = thisTransform.rotation;
                newRotation.y = currentYaw;

                thisTransform.rotation = newRotation;
            }

            // fxFlippedLeft starts false, so particles are negated the first time the mover faces
            // left and again only when it turns back right.
            if (fxToFlip != null && fxFlippedLeft != (currentYaw < 0f))
            {
                fxFlippedLeft = currentYaw < 0f;
                foreach (ParticleSystem fx in fxToFlip)
                {
                    // Negates start rotation only when the facing changes, so repeated calls
                    // keep the flip.
                    fx.startRotation = -fx.startRotation;
                }
            }
        }
    }
}
