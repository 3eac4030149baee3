/*
 * Moves a camera-like object toward a destination, m_FinalDestination, by SmoothDamp each physics
 * step, or by forces when m_UsePhysics is set. UpdateTargetPosition derives that destination from
 * a followed Transform, adding a sideways sway and optional fixed-length pulse steps. PanCamera
 * messages offset the destination while nothing is being followed, and CenterCamera sends it to a
 * fixed point until FollowMe supplies a new target. Every destination passes through SetPosition,
 * which can clamp it to world bounds that narrow or widen with the z value.
 */
using UnityEngine;

public class FollowXYSmooth : MonoBehaviour
{

    public Transform m_FollowTarget;
    public bool m_ClampCamera = false;
    public Vector3 m_WorldBoundsMin = new Vector3(-1000,-1000,-10);
    public Vector3 m_WorldBoundsMax = new Vector3(1000, 1000, -10); 
    public float m_PositionVariance = 0.0f;
    /// <summary>
    /// SmoothDamp's running velocity state, carried from one Move call to the next.
    /// </summary>
    private Vector3 m_Velocity = Vector3.zero;
    public float m_MovementDamping = 0.3f;
    public float m_MovementDampingMax = 0.3f;
    public float m_SinWaveFactor = 1.0f;
    public float m_PulseMoveDistance = 0.0f;
    public float m_PulseMoveInterval = 0.0f;
    public float m_PulseMoveDistanceIncrease = 0.0f;
    public bool m_UsePhysics = false;
    public float m_MovementForceMagnitude = 100.0f;
    public float m_MaxSpeed = 10.0f;
    float m_CurrentMaxSpeed = 10.0f;

    private Vector3 m_LastLocation = new Vector3();
    /// <summary>
    /// True only after an UpdateTargetPosition call that found the target point changed; while
    /// true, pans are ignored.
    /// </summary>
    private bool m_Followed = false;
    /// <summary>
    /// Set by CenterCamera and cleared by FollowMe; it blocks pans and keeps Move easing even with
    /// no target.
    /// </summary>
    private bool m_Cinematic = false;
    private Vector3 m_FinalDestination = new Vector3();

    Timer m_PulseMoveTimer = null;
    /// <summary>
    /// Width term taken from the starting z; SetPosition compares the same term for the new z
    /// against it to shift the x and y bounds.
    /// </summary>
    float m_InitX = 0.0f;

    // Use this for initialization
    protected virtual void Awake()
    {
        m_CurrentMaxSpeed = m_MaxSpeed;
        m_LastLocation = m_FinalDestination = transform.localPosition;
        float fovrad = Camera.main.fieldOfView * Mathf.Deg2Rad;
        m_InitX = Mathf.Abs(Mathf.Atan(fovrad) * m_LastLocation.z) ;
        if (m_PulseMoveInterval > 0.0f)
        {
            m_PulseMoveTimer = new Timer(m_PulseMoveInterval, false);
        }
    }

    protected virtual void FixedUpdate()
    {
        // With a pulse interval the destination is refreshed only when the timer elapses, and each
        // pulse lengthens the step by m_PulseMoveDistanceIncrease; otherwise it is refreshed every
        // step. Inside FixedUpdate, Time.deltaTime returns the fixed step.
        if (m_PulseMoveInterval > 0 && m_PulseMoveTimer != null)
        {
            m_PulseMoveTimer.Update(Time.deltaTime);
            if (m_PulseMoveTimer.GetIsElapsed())
            {
                m_PulseMoveDistance += m_PulseMoveDistanceIncrease;
                UpdateTargetPosition();
                m_PulseMoveTimer.Reset();
            }
        }else
        {
            UpdateTargetPosition();
        }
        // Move runs every step, so easing continues between pulses.
        Move();
    }

    protected virtual void OnEnable()
    {
        Messenger<Vector3>.AddListener(gameObject, "PanCamera", OnPan);
        Messenger<Vector3>.AddListener(gameObject, "CenterCamera", OnCenterCamera);
        Messenger<Transform>.AddListener(gameObject, "FollowMe", OnFollowMe);
    }
    protected virtual void OnDisable()
    {
        Messenger<Vector3>.RemoveListener(gameObject, "PanCamera", OnPan);
        Messenger<Vector3>.RemoveListener(gameObject, "CenterCamera", OnCenterCamera);
        Messenger<Transform>.RemoveListener(gameObject, "FollowMe", OnFollowMe);
    }

    void OnFollowMe( ref Transform Follow)
    {
        m_Cinematic = false;
        m_FollowTarget = Follow;
    }

    void OnPan( ref Vector3 Pan )
    {
        // Pans add to the current destination, so repeated pans accumulate.
        if( !m_Followed && !m_Cinematic )
        {
            SetPosition(new Vector3(  m_FinalDestination.x + Pan.x, m_FinalDestination.y + Pan.y, m_FinalDestination.z + Pan.z ));
        }
    }

    void OnCenterCamera( ref Vector3 Pos)
    {
        // Dropping the target keeps the camera out of follow mode until FollowMe; meanwhile Move
        // eases it to Pos.
        m_Cinematic = true;
        m_FollowTarget = null;
        SetPosition(Pos);
    }

    public void SetFollowTarget(Transform FollowTarget)
    {
        m_FollowTarget = FollowTarget;
        UpdateTargetPosition();
    }

    protected virtual void UpdateTargetPosition()
    {
        m_Followed = false;
        float MovementSin = Mathf.Sin( Time.time / m_SinWaveFactor );
        if (null != m_FollowTarget )
        {
            Vector3 NextLocation = gameObject.transform.position;
            // The target must carry a Rigidbody. Crossing its travel direction with forward gives
            // the perpendicular in the XY plane, so the sway runs sideways to its motion; e.g.
            // moving along +x gives variance along -y, scaled by m_PositionVariance and a sine of
            // time over m_SinWaveFactor.
            Vector3 Variance =  Vector3.Cross(   m_FollowTarget.GetComponent<Rigidbody>().velocity.normalized, Vector3.forward );

            // Only x and y follow the target; z keeps this object's current world z.
            NextLocation.x = m_FollowTarget.position.x + (Variance.x * m_PositionVariance * MovementSin) ;
            NextLocation.y = m_FollowTarget.position.y + (Variance.y * m_PositionVariance * MovementSin);

            // A positive pulse distance replaces the full jump with a fixed step toward the target
            // point: from (0,0) toward (10,0) with distance 2 the destination becomes (2,0).
            if (m_PulseMoveDistance > 0)
            {
                Vector3 PulseMoveDirection = (NextLocation - gameObject.transform.position);
                PulseMoveDirection.Normalize();
                NextLocation = gameObject.transform.position + (PulseMoveDirection * m_PulseMoveDistance);
            }

            // An unchanged point is not sent again, so a stationary target leaves m_Followed false
            // and lets pans through.
            if( NextLocation != m_LastLocation )
            {
                m_LastLocation = NextLocation;
                
                m_Followed = true;

                if (m_UsePhysics && null != GetComponent<Rigidbody>() )
                {
                    // Physics mode pushes with a force of constant magnitude in XY toward the
                    // point, whatever the distance.
                    Vector3 force = NextLocation - gameObject.transform.position;
                    force.z = 0;
                    force.Normalize();
                    force *= m_MovementForceMagnitude; 
                    GetComponent<Rigidbody>().AddForce(force);
                }
                // The destination is set in physics mode as well, though Move does not ease toward
                // it there.
                SetPosition(NextLocation);
            }
        }
    }

    void ClampSpeed()
    {
        m_CurrentMaxSpeed = m_MaxSpeed;
        if (GetComponent<Rigidbody>().velocity.magnitude > m_CurrentMaxSpeed)
        {
            Debug.Log("Clamping speed");
            GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.normalized * m_CurrentMaxSpeed;
        }
    }

    protected void Move()
    {
        // Physics mode leaves motion to the Rigidbody; a centre request moves it as a target does.
        if ((m_FollowTarget != null || m_Cinematic) && !m_UsePhysics)
        {
            transform.position = Vector3.SmoothDamp(transform.position, m_FinalDestination, ref m_Velocity, m_MovementDamping);
        }
    }

    void SetPosition( Vector3 Position)
    {
        if (m_ClampCamera)
        {
            #region ClampCamera
            // Example with a 60 degree view: atan(1.047) is about 0.808, so a start at z -10 gives
            // m_InitX 8.08; at z -20 x is 16.16 and dif is -8.08, so the x and y bounds each pull
            // in by 8.08 on both sides. A z nearer than the start widens them instead.
            Position.z = Mathf.Clamp(Position.z, m_WorldBoundsMin.z, m_WorldBoundsMax.z);
            float fovrad = Camera.main.fieldOfView * Mathf.Deg2Rad;
            float x = Mathf.Abs(Mathf.Atan(fovrad) * Position.z);
            float dif = m_InitX - x;
            Vector3 newBoundsMin = m_WorldBoundsMin;
            Vector3 newBoundsMax = m_WorldBoundsMax;
            newBoundsMin.x -= dif;
            newBoundsMax.x += dif;
            newBoundsMin.y -= dif;
            newBoundsMax.y += dif;
            Position.x = Mathf.Clamp(Position.x, newBoundsMin.x, newBoundsMax.x);
            Position.y = Mathf.Clamp(Position.y, newBoundsMin.y, newBoundsMax.y);
            #endregion
        }
        m_FinalDestination = Position;
    }
}
