/*
 * Tracks a pooled object's spawn state, hit points and effects. OnSpawned resets hit points and
 * announces Spawn on this object; OnSpawnedFromSpawner records the spawner and plays the spawn
 * effect. While enabled, it listens on its own GameObject for EndGame, which despawns silently,
 * and for SetSpawnNode. Despawn notifies the spawner and then returns the transform to PoolBoss.
 */
using UnityEngine;

public class Spawnable : MonoBehaviour 
{
    public string m_MessageOnDeath = "";
    public int startingHitPoints = 1;

    public BasicEffect m_SpawnEffect;

    public BasicEffect m_DeathEffect;

    public int m_MinimumLevel = 0;

    public Collider colliderForValidSpawnPlacement = null;
    
    int hitPoints;

    GameObject m_SpawningGameObject;
    SpawnNode m_SpawnNode;
    bool isSpawned = false;

    /// <summary>
    /// Copy of this, needed because Broadcast takes the argument by ref. It stays null until the
    /// first OnSpawned.
    /// </summary>
    Spawnable thisRef;

    void OnEnable()
    {
        Messenger.AddListener(gameObject, MsgKeys.EndGame, OnEndGame);
        Messenger<SpawnNode>.AddListener(gameObject, MsgKeys.SetSpawnNode, OnSetSpawnNode);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.EndGame, OnEndGame);
        Messenger<SpawnNode>.RemoveListener(gameObject, MsgKeys.SetSpawnNode, OnSetSpawnNode);
    }

    public SpawnNode GetSpawnNode()
    {
        return m_SpawnNode;
    }

    public GameObject GetSpawningGameObject()
    {
        return m_SpawningGameObject;
    }

    public void Despawn(bool silent = false)
    {
        // This guard makes repeat calls do nothing, so no second effect or notice is sent.
        if (!isSpawned)
            return;

        isSpawned = false;

        if (!silent)
            PlayDespawnedFX();

        GameObject thisGameObject = gameObject;

        if (null != m_SpawningGameObject)
        {
            // Passed by ref, so a listener may overwrite m_SpawningGameObject.
            Messenger<GameObject, GameObject>.Broadcast(m_SpawningGameObject, MsgKeys.SpawnableDespawned, ref thisGameObject, ref m_SpawningGameObject);
        }

        PoolBoss.Despawn(transform);
    }

    public void PlaySpawnedFX()
    {
        BasicEffect.PlayEffect(gameObject, m_SpawnEffect);
    }

    public void PlayDespawnedFX()
    {
        BasicEffect.PlayEffect(gameObject, m_DeathEffect);
    }

    public int DoDamage(int damagePoints)
    {
        // There is no floor: 1 hit point minus 3 damage leaves -2.
        hitPoints -= damagePoints;

        Messenger<Spawnable>.BroadcastToAllListeners(MsgKeys.SpawnableDamaged, ref thisRef);

        return hitPoints;
    }

    public int GetHitPoints()
    {
        return hitPoints;
    }

    public float GetHitPointsAsPercent()
    {
        if (startingHitPoints == 0)
            return 0f;

        return (float)hitPoints / (float)startingHitPoints;
    }

    // It's spawned from the pool
    public void OnSpawned()
    {
        isSpawned = true;

        hitPoints = startingHitPoints;

        thisRef = this;

        Messenger.Broadcast(gameObject, MsgKeys.Spawn);
    }

    // It's spawned from the spawner
    public void OnSpawnedFromSpawner(GameObject SpawningGameObject)
    {
        m_SpawningGameObject = SpawningGameObject;
        PlaySpawnedFX();
    }

    public void OnSetSpawnNode(ref SpawnNode newNode)
    {
        m_SpawnNode = newNode;
    }
    
    public void OnEndGame()
    {
        Despawn(true);
    }
}
