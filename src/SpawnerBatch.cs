/*
 * Extends Spawner so that each DoSpawn spawns a batch of m_BatchSize units, for a limited number
 * of batches, usually paced by a SpawnerTimer. Spawning starts in phase 1 rather than phase 2.
 * Reset either restarts the timer or spawns a batch at once. A despawn that leaves room under the
 * alive cap lets a paused timer run again.
 */
using UnityEngine;

public class SpawnerBatch : Spawner
{
    public int m_NumBatchesToSpawn = 1;
    public int m_BatchSize = 1;
    public SpawnerTimer m_Timer;

    protected int numRemainingBatchesToSpawn;

    protected void Start()
    {
        numRemainingBatchesToSpawn = m_NumBatchesToSpawn;
    }

    protected override void OnStartGamePhase1()
    {
        isSpawningActive = true;

        if( spawnOnGameStart )
        {
            Reset();
        }
    }

    protected override void OnSpawnableDespawned( ref GameObject Spawnable, ref GameObject SpawnerOrigin )
    {
        // The base decrement runs first, so the cap comparison below uses the updated count.
        base.OnSpawnableDespawned( ref Spawnable, ref SpawnerOrigin );

        if( m_NumSpawnablesAlive < m_MaxNumberAlive &&
            null != m_Timer )
        {
            // if priest despawns, they're either converted or dead anyway.
            // They go away for some time no matter what.
            if( MultiTagsHelperMethods.HasTag( Spawnable, "priest" ) )
            {
                // A despawned priest that is still alive restarts the spawner through Reset; a
                // dead one only resumes the timer.
                Peep p = Spawnable.GetComponent<Peep>();
                if( null != p && p.IsAlive() )
                {
                    Reset();
                }
                else
                {
                    m_Timer.Resume();
                }
            }
            else
            {
                m_Timer.Resume();
            }
        }

    }

    public override bool DoSpawn()
    {
        // Unlike the base class, an inactive spawner does not count the call.
        if( true == isSpawningActive )
        {
            m_NumSpawnCalls++;
            return SpawnBatch();
        }
        else
        {
            return false;
        }
    }

    public override void Reset()
    {
        {
            base.Reset();
            numRemainingBatchesToSpawn = m_NumBatchesToSpawn;

            if( null != m_Timer )
            {
                m_Timer.Reset();
            }
            else
            {
                // Without a timer, a reset spawns one batch right away, provided spawning is
                // active.
                DoSpawn();
            }
        }
    }

    protected virtual bool SpawnBatch()
    {
        // no batches left to spawn; a negative count spawns without limit
        if( numRemainingBatchesToSpawn == 0 )
        {
            return false;
        }

        bool spawned = false;
        for( int i = 0; i < m_BatchSize; i++ )
        {
            if( null != Spawn() )
            {
                spawned = true;
            }
        }

        // A positive count goes down once per batch, even if no unit spawned. A count of 2 allows
        // two batches, 2 to 1 to 0, and later calls return false.
        if( 0 < numRemainingBatchesToSpawn )
        {
            numRemainingBatchesToSpawn--;
        }

        return spawned;
    }
}
