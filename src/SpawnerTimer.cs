/*
 * Paces a Spawner on a random interval. Each FixedUpdate advances a timer, and when it elapses the
 * timer restarts and DoSpawn is called. If m_pauseTimerWhileSpawnsAreAlive is set, a successful
 * spawn pauses the timer until Resume or Reset.
 */
using UnityEngine;

public class SpawnerTimer : MonoBehaviour
{
    public Spawner mySpawner;
    public float m_SpawnTimeIntervalMin;
    public float m_SpawnTimeIntervalMax;
    public float m_InitialDelay;
    public bool m_pauseTimerWhileSpawnsAreAlive;
    protected Timer m_SpawnTimer;       // Timer which is reset after m_SpawnTimeInterval
    private bool paused;

    private void Start()
    {
        Reset();
    }

    private void FixedUpdate()
    {
        if( false == paused && null != mySpawner )
        {
            m_SpawnTimer.Update( Time.deltaTime );  // Must always have a delta, bad for FPS!
            if( m_SpawnTimer.GetIsElapsed() )
            {
                m_SpawnTimer.Reset();
                bool didSpawn = mySpawner.DoSpawn();
                // Once set, paused clears only through Resume or Reset. SpawnerBatch calls Resume
                // when a despawn leaves room under its cap.
                paused = ( m_pauseTimerWhileSpawnsAreAlive && didSpawn );
            }
        }
    }

    public void Resume()
    {
        paused = false;
    }

    public void Reset()
    {
        // The interval is drawn once per Reset, so every cycle until the next Reset uses the same
        // length.
        float t = Random.Range( m_SpawnTimeIntervalMin, m_SpawnTimeIntervalMax );
        m_SpawnTimer = new Timer( t, false );
        m_SpawnTimer.SetRemaining( m_InitialDelay );
        paused = false;
    }
}
