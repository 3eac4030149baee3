/*
 * Listens for game-phase and spawn messages on its own GameObject and creates spawnable instances
 * from a pool. DoSpawn counts the call and goes through Spawn, which refuses while spawning is
 * inactive or conditions fail. It then calls SpawnAtPosition, which enforces the alive cap, picks
 * a prefab from the list asset or the prefab array, optionally searches for a free random
 * position, and applies parent, sort order, scale and color. The alive counter rises in
 * OnSpawnableSpawned and falls when a despawn message names this spawner as its origin. A failed
 * position search schedules a retry a moment later.
 */
using UnityEngine;

#region TOP_LEVEL_CLASSES
public class Spawner : MonoBehaviour
{
    [Header( "What to Spawn" )]
    public SpawnableList m_SpawnableList;
    // collection of spawnables
    public Spawnable[] m_SpawnablePrefabs;
    /// <summary>
    /// The cap on live spawnables. SpawnAtPosition clamps negative values to 0, so a value of 0 or
    /// less blocks every spawn.
    /// </summary>
    public int m_MaxNumberAlive;
    // settings that can also be set by inherit classes
    public GameObject m_destroyedBuildingMessageRelayGameObject;

    [Header( "Where to Spawn" )]
    public bool spawnAtLocalOrigin;            // kind of feels more predictable
    public LayerMask m_CollisionFilter;         // The layers considered when evaluating a valid spawn position
    public bool m_PreRandomPosition;
    public bool m_SpawnOnlyOnEdgeOfColliderBounds;
    public bool m_ForceEdgesX;
    public bool m_ForceEdgesY;
    public Camera m_CameraToSpawnAwayFrom;

    [Header( "How to Spawn" )]
    public Conditions spawnerConditions;
    public bool applyScaleVariance;
    public Transform assignToParentTransform;
    public ColorPresets dynamicColorPresets;

    // settings with setters
    protected bool isSpawningActive;

    // stats
    protected int m_NumSpawnCalls = 0;                  // When calling DoSpawn() this goes up by 1
    protected int m_NumSpawnablesSpawned = 0;           // Spawn creates a unit, this goes up by 1
    /// <summary>
    /// Zeroed by Reset and clamped at 0 in OnSpawnableDespawned. SpawnAtPosition compares it
    /// against m_MaxNumberAlive.
    /// </summary>
    protected int m_NumSpawnablesAlive = 0;             // When a spawn dies, it tells us a valid object has died

    // caches
    protected Vector3 delaySavePosition;
    /// <summary>
    /// The retry target is kept in fields because Invoke by method name passes no arguments. A
    /// second failed spawn before the retry runs overwrites both values.
    /// </summary>
    protected int delaySaveSortOrder;

    /// <summary>
    /// When true, OnStartGamePhase2 spawns once right after it turns spawning on.
    /// </summary>
    public bool spawnOnGameStart = true;
    /// <summary>
    /// Per-axis Random.Range bounds, used only when applyScaleVariance is set. The default of one
    /// on every axis leaves the scale unchanged.
    /// </summary>
    public Vector3 minScaleFactor = Vector3.one;
    public Vector3 maxScaleFactor = Vector3.one;

    /// <summary>
    /// Listeners are registered on this GameObject, so the messages must be broadcast to it.
    /// OnDisable removes the same set, and subclasses that override either method call the base.
    /// </summary>
    protected virtual void OnEnable()
    {
        Messenger.AddListener( gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1 );
        Messenger.AddListener( gameObject, MsgKeys.StartGamePhase2, OnStartGamePhase2 );
        Messenger.AddListener( gameObject, MsgKeys.EndGame, OnEndGame );
        Messenger<GameObject, GameObject>.AddListener( gameObject, MsgKeys.SpawnableDespawned, OnSpawnableDespawned );
        Messenger.AddListener( gameObject, MsgKeys.DoSpawn, OnDoSpawn );

        Messenger<Building>.AddListener( gameObject, MsgKeys.BuildingDestroyed, OnBuildingDestroyed );
    }

    protected virtual void OnDisable()
    {
        Messenger.RemoveListener( gameObject, MsgKeys.StartGamePhase1, OnStartGamePhase1 );
        Messenger.RemoveListener( gameObject, MsgKeys.StartGamePhase2, OnStartGamePhase2 );
        Messenger.RemoveListener( gameObject, MsgKeys.EndGame, OnEndGame );
        Messenger<GameObject, GameObject>.RemoveListener( gameObject, MsgKeys.SpawnableDespawned, OnSpawnableDespawned );
        Messenger.RemoveListener( gameObject, MsgKeys.DoSpawn, OnDoSpawn );

        Messenger<Building>.RemoveListener( gameObject, MsgKeys.BuildingDestroyed, OnBuildingDestroyed );
    }

    protected virtual void OnStartGamePhase1()
    {
    }

    protected virtual void OnStartGamePhase2()
    {
        // Spawning is switched on in phase 2, not phase 1. Until then Spawn returns null.
        isSpawningActive = true;

        // The conflict is only logged. GetNewObjectPosition then lets m_ForceEdgesX win.
        if( m_ForceEdgesX && m_ForceEdgesY )
        {
            Debug.LogError( "m_ForceEdgesX and m_ForceEdgesY cannot both be true!" );
        }
    
        if( spawnOnGameStart )
        {
            DoSpawn();
        }
    }

    protected virtual void OnEndGame()
    {
        isSpawningActive = false;
    }

    /// <summary>
    /// Both counters rise before the component lookup, so each created instance counts toward the
    /// alive cap. The relay object, when set, is told about each new spawnable.
    /// </summary>
    protected virtual Spawnable OnSpawnableSpawned( GameObject NewObject )
    {
        m_NumSpawnablesSpawned++;
        m_NumSpawnablesAlive++;
        Spawnable newSpawnable = NewObject.GetComponent<Spawnable>();
        newSpawnable.OnSpawnedFromSpawner(gameObject);

        if( null != m_destroyedBuildingMessageRelayGameObject
            && null != newSpawnable )
        {
            Messenger<Spawnable>.Broadcast(m_destroyedBuildingMessageRelayGameObject, MsgKeys.SpawnedOriginalSpawnable, ref newSpawnable);
        }

        return newSpawnable;
    }

    protected virtual void OnSpawnableDespawned( ref GameObject Spawnable, ref GameObject SpawnerOrigin )
    {
        // Only despawns whose origin is this GameObject lower the count; all others are ignored.
        if( null != SpawnerOrigin &&
            gameObject.GetInstanceID() == SpawnerOrigin.GetInstanceID() )
        {
            m_NumSpawnablesAlive--;
            // A count below zero is logged and reset to 0, so the cap comparison never works from
            // a negative count.
            if( m_NumSpawnablesAlive < 0 )
            {
                Debug.LogWarning( "NumSpawnablesAlive dropped below 0 somehow in " + gameObject.name + ", resetting to 0." );
                m_NumSpawnablesAlive = 0;
            }
        }
    }

    /// <summary>
    /// Forwards the destroyed building to the relay object when one is assigned; otherwise the
    /// message goes no further.
    /// </summary>
    private void OnBuildingDestroyed(ref Building destroyedBuilding)
    {
        if( null != m_destroyedBuildingMessageRelayGameObject )
        {
            Messenger<Building>.Broadcast(m_destroyedBuildingMessageRelayGameObject, MsgKeys.BuildingDestroyed, ref destroyedBuilding);
        }
    }

    protected void OnDoSpawn()
    {
        DoSpawn();
    }

    public void SetSpawningEnabled(bool IsEnabled)
    {
        isSpawningActive = IsEnabled;
    }

    /// <summary>
    /// Same effect as SetSpawningEnabled, with the ref parameter form used by the messaging
    /// callbacks here.
    /// </summary>
    public void OnSetSpawningEnabled( ref bool IsEnabled )
    {
        isSpawningActive = IsEnabled;
    }

    //==========
    // FUNCTIONS

    public virtual bool DoSpawn()
    {
        // The call is counted even when Spawn returns null, so m_NumSpawnCalls can exceed
        // m_NumSpawnablesSpawned.
        m_NumSpawnCalls++;
        return ( null != Spawn() );
    }

    /// <summary>
    /// Only the stats are zeroed. isSpawningActive and any pending retry stay as they were.
    /// </summary>
    public virtual void Reset()
    {
        m_NumSpawnCalls = 0;
        m_NumSpawnablesSpawned = 0;
        m_NumSpawnablesAlive = 0;
    }

    /// <summary>
    /// Searches for a random point inside the spawner's own collider bounds, in the XY plane. A
    /// sphere of the prefab's approximate size must touch nothing on m_CollisionFilter there and,
    /// if a camera is set, must lie outside its view. Returns false when the prefab collider is
    /// null or the attempt limit is reached.
    /// </summary>
    protected virtual bool GetNewObjectPosition( Collider PrefabCollider, ref Vector3 resultPosition )
    {
        resultPosition = Vector3.zero;
        float spawnLengthRadiusApprox = 0f;
        if( null == PrefabCollider )
        {
            Debug.LogError( "PrefabCollider was null for " + gameObject.name );
            return false;
        }

        // These are exact type checks, so any other collider type leaves the size at 0. A box uses
        // its largest size component: size (2, 5, 3) gives 5.
        if( PrefabCollider.GetType() == typeof( SphereCollider ) )
        {
            spawnLengthRadiusApprox = ((SphereCollider)PrefabCollider).radius;
        }
        else if( PrefabCollider.GetType() == typeof( BoxCollider ) )
        {
            BoxCollider bc = (BoxCollider)PrefabCollider;
            spawnLengthRadiusApprox = ( bc.size.x > bc.size.y ) ? bc.size.x : bc.size.y;
            spawnLengthRadiusApprox = ( bc.size.z > spawnLengthRadiusApprox ) ? bc.size.z : spawnLengthRadiusApprox;
        }

        Vector3 spawnerBoundsCenter = Vector3.zero, spawnerBoundsExtents = Vector3.zero;
        // Without a collider on the spawner, center and extents stay zero, so every candidate
        // lands at the origin.
        if( null != GetComponent<Collider>() )
        {
            spawnerBoundsCenter = GetComponent<Collider>().bounds.center;
            spawnerBoundsExtents = GetComponent<Collider>().bounds.extents;
        }

        int attemptCount = 0;
        bool invalidPosition = true;
        // Candidates are tested at z equal to minus the size; z is set back to 0 before a
        // successful return.
        resultPosition.z = -spawnLengthRadiusApprox;

        // The camera test uses a cube whose full side equals the size, re-centred on each
        // candidate.
        Bounds cameraPositionTestBounds = new Bounds( Vector3.zero, new Vector3( spawnLengthRadiusApprox, spawnLengthRadiusApprox, spawnLengthRadiusApprox ) );
        Plane[] cameraFrustum = null;
        if( null != m_CameraToSpawnAwayFrom )
        {
            cameraFrustum = GeometryUtility.CalculateFrustumPlanes( m_CameraToSpawnAwayFrom );
        }


        bool doEdgesOnly = m_SpawnOnlyOnEdgeOfColliderBounds;
        bool forceEdgeX = false;
        bool forceEdgeY = false;
        // Edge mode pins one axis to the minimum or maximum edge of the spawner bounds for the
        // whole search, and the other axis stays random. With center x 0, extent x 10, forceEdgeX
        // and edgeCalcMin set, x is -10 on every attempt.
        if( doEdgesOnly )
        {
            if( m_ForceEdgesX || m_ForceEdgesY )
            {
                forceEdgeX = m_ForceEdgesX;
            }
            else
            {
                // With neither flag set, a coin flip picks which axis is pinned.
                forceEdgeX = ( Random.Range( 0f, 1f ) < 0.5f );
            }
            forceEdgeY = !forceEdgeX;
            bool edgeCalcMin = Random.Range( 0f, 1f ) < 0.5f;
            if( forceEdgeX )
            {
                resultPosition.x = ( edgeCalcMin ) ? spawnerBoundsCenter.x - spawnerBoundsExtents.x : spawnerBoundsCenter.x + spawnerBoundsExtents.x;
            }
            else
            {
                resultPosition.y = ( edgeCalcMin ) ? spawnerBoundsCenter.y - spawnerBoundsExtents.y : spawnerBoundsCenter.y + spawnerBoundsExtents.y;
            }
        }

        while( invalidPosition )
        {

            // Test if the spawner collider even reaches this far horizontally or vertically, if we didn't use the if, we'd get limited squarish distribution instead of gaussian
            if( spawnerBoundsCenter.x + spawnerBoundsExtents.x >= spawnerBoundsCenter.x - spawnerBoundsExtents.x
                && false == forceEdgeX )
            {
                resultPosition.x = Random.Range( spawnerBoundsCenter.x - spawnerBoundsExtents.x,
                                                  spawnerBoundsCenter.x + spawnerBoundsExtents.x );
            }
            if( spawnerBoundsCenter.y + spawnerBoundsExtents.y >= spawnerBoundsCenter.y - spawnerBoundsExtents.y
                && false == forceEdgeY )
            {
                resultPosition.y = Random.Range( spawnerBoundsCenter.y - spawnerBoundsExtents.y,
                                                  spawnerBoundsCenter.y + spawnerBoundsExtents.y );
            }

            // A candidate is invalid if the sphere overlaps any collider on the filtered layers.
            invalidPosition = Physics.CheckSphere( resultPosition, spawnLengthRadiusApprox, m_CollisionFilter );

            // check the camera frustum as well, Is it in view? must still retest because may have collided with spawnables.
            if( false == invalidPosition && null != m_CameraToSpawnAwayFrom )
            {
                cameraPositionTestBounds.center = resultPosition;
                // TestPlanesAABB is true when the cube intersects the frustum, so a visible
                // candidate stays invalid.
                invalidPosition = GeometryUtility.TestPlanesAABB( cameraFrustum, cameraPositionTestBounds );
            }

            // The limit is checked before validity ends the loop, so only the first 33 candidates
            // can be accepted. The 34th pass returns false.
            if( attemptCount > 32 )
            {
                // "Spawner couldn't find a valid spawn position for "spawn here"!"
                if( DebugManager.instance.debugMode )
                {
                    Debug.Log( "Spawner unable to find a valid position, radius: " + spawnLengthRadiusApprox + ", lastpos: " + resultPosition );
                }
                return false;
            }

            attemptCount++;
        }

        if( attemptCount > 32 )
        {
            return false;
        }

        // Returned positions always lie in the z = 0 plane.
        resultPosition.z = 0f;

        return true;
    }

    protected virtual Spawnable Spawn()
    {
        // Spawn and DelayedSpawnAtPosition apply the same gate: active spawning and met
        // conditions.
        if( false == isSpawningActive ) { return null; }

        if( null != spawnerConditions && false == spawnerConditions.AreConditionsMet() )
        {
            return null;            
        }

        // The chosen point is only a starting value. With m_PreRandomPosition set, the search
        // result replaces it.
        if( spawnAtLocalOrigin )
        {
            return SpawnAtPosition( transform.position );
        }
        else
        {
            return SpawnAtPosition( Vector3.zero );
        }
    }

    protected void DelayedSpawnAtPosition()
    {
        // A retry spawns only while Spawn would, so it stops once spawning ends.
        if( false == isSpawningActive || ( null != spawnerConditions && false == spawnerConditions.AreConditionsMet() ) ) { return; }
        SpawnAtPosition( delaySavePosition, delaySaveSortOrder );
    }

    protected virtual Spawnable SpawnAtPosition( Vector3 position, int sortOrder = 0 )
    {

        // A negative cap is treated as 0, which blocks all spawns.
        int maxNumAlive = Mathf.Max( 0, m_MaxNumberAlive );
        if( m_NumSpawnablesAlive >= maxNumAlive )
        {
            return null;
        }

        Spawnable prefab = null;
        Vector3 newPosition = position;

        // spawn a spawnable from persons over mysterious spawnable list scriptable object file, aka warning difficult to trace where spawning comes from
        if( null != m_SpawnableList )
        {
            // The list asset takes precedence over the array whenever it is assigned.
            prefab = m_SpawnableList.GetRandomSpawnable();
        }
        // or spawn by direct reference to list of spawnables
        else if( null != m_SpawnablePrefabs &&
            m_SpawnablePrefabs.Length > 0 )
        {
            int spawnableIndex = 0;

            // Use RandomRangeWeighted? Should be good enough, however modify if spawns need weighting. No current use case.
            spawnableIndex = UnityEngine.Random.Range( 0, m_SpawnablePrefabs.Length );

            // These checks only log. A null entry leads to no spawn below, while an entry without
            // a collider is still used.
            if( null == m_SpawnablePrefabs[spawnableIndex] )
            {
                Debug.LogWarning( name + ": Spawnable prefab was null, check array for missing/null prefabs." );
            }
            else if( null == m_SpawnablePrefabs[spawnableIndex].gameObject.GetComponent<Collider>() )
            {
                Debug.LogError( "Spawnable must have a collider to be spawned." );
            }

            prefab = m_SpawnablePrefabs[spawnableIndex];
        }

        if( null != prefab )
        {

            // Due to load, only calc new position if pre randomize feature is set.
            if( m_PreRandomPosition
                && false == GetNewObjectPosition( prefab.colliderForValidSpawnPlacement, ref newPosition ) )
            {
                // On a failed search, the requested position and sort order are saved and
                // DelayedSpawnAtPosition retries after 0.01 seconds. This call returns null, so
                // DoSpawn reports failure even if the retry later succeeds.
                delaySavePosition = position;
                delaySaveSortOrder = sortOrder;
                Invoke( "DelayedSpawnAtPosition", 0.01f );
                return null;
            }

            // Create from selected prefab
            // SPAWNING COMES OVER HERE
            Transform spawnedInstance = PoolBoss.Spawn( prefab.gameObject.transform, newPosition, prefab.gameObject.transform.localRotation );
            // If the pool returns nothing, no counter changes.
            if( null == spawnedInstance ) { return null; }

            if( null != assignToParentTransform )
            {
                spawnedInstance.parent = assignToParentTransform;
            }

            GameObject ObjectToAdd = spawnedInstance.gameObject;
            // The sort order reaches the instance only by message. It is 0 unless the caller
            // passes another value.
            Messenger<int>.Broadcast( ObjectToAdd, MsgKeys.SetSortOrder, ref sortOrder );

            // Each axis gets its own random factor; for example, min (0.8, 0.8, 1) and max (1.2,
            // 1.2, 1) may give (1.1, 0.9, 1). If the broadcast reports failure, the factors are
            // multiplied into localScale directly, so (2, 2, 1) becomes (2.2, 1.8, 1).
            if( applyScaleVariance )
            {
                Vector3 scaleVariance = new Vector3( Random.Range( minScaleFactor.x, maxScaleFactor.x ), Random.Range( minScaleFactor.y, maxScaleFactor.y ), Random.Range( minScaleFactor.z, maxScaleFactor.z ) );
                bool wasMessageSuccessful = Messenger<Vector3>.Broadcast( ObjectToAdd, MsgKeys.MultiplyScale, ref scaleVariance );
                if( false == wasMessageSuccessful )
                {
                    scaleVariance.x *= spawnedInstance.localScale.x;
                    scaleVariance.y *= spawnedInstance.localScale.y;
                    scaleVariance.z *= spawnedInstance.localScale.z;
                    spawnedInstance.localScale = scaleVariance;
                }
            }

            // One random preset color is chosen per spawn and delivered by message.
            if( null != dynamicColorPresets )
            {
                Color tableColor = dynamicColorPresets.getRandomColor();
                Messenger<Color>.Broadcast( ObjectToAdd, MsgKeys.ApplyColor, ref tableColor );
            }

            // Counting and relaying happen only for instances that reached this point.
            return OnSpawnableSpawned( ObjectToAdd );
        }

        return null;
    }
}
#endregion // TOP_LEVEL_CLASSES
