/*
 * Keeps the state of one spawn slot: the spawnable now placed there, whether the slot has been
 * filled once, whether it is still alive, and the scale and color read from its first spawnable.
 * SetOriginalSpawnable fills the slot the first time and takes that snapshot. Later refills go
 * through SetRecycledSpawnable and keep the snapshot. Reset returns the slot to its unfilled,
 * alive state.
 */
using UnityEngine;

public class SpawnNode : MonoBehaviour
{
    public int sortOrder;

    bool isAlive = true;
    Spawnable mySpawnable;
    bool hasSpawnedOnce = false;

    bool isSpawnableCached = false;
    Vector3 cacheScale;
    Color cacheColor = Color.white;

    // getters
    public bool IsAlive() { return isAlive; }
    public bool HasACachedSpawn() { return isSpawnableCached; }
    public bool HasSpawnedOnce() { return hasSpawnedOnce; }

    //==========
    // FUNCTIONS

    public void SetOriginalSpawnable( Spawnable newSpawnable )
    {
        mySpawnable = newSpawnable;
        hasSpawnedOnce = true;
        // The snapshot is taken only here, so recycled spawnables reuse the first one's scale and
        // color. A null spawnable leaves the node marked as spawned but with no cached settings.
        CacheDynamicSettings();
    }

    public void SetRecycledSpawnable( Spawnable recycledSpawnable )
    {
        mySpawnable = recycledSpawnable;
    }

    public Vector3 GetCachedScale()
    {
        return cacheScale;
    }
    public Color GetCachedColor()
    {
        return cacheColor;
    }

    public void Kill()
    {
        isAlive = false;
        mySpawnable = null;
    }

    public void Cull()
    {
        if( null != mySpawnable )
        {
            mySpawnable.Despawn( true );
            mySpawnable = null;
        }
    }

    public void Reset()
    {
        mySpawnable = null;
        isAlive = true;
        hasSpawnedOnce = false;
        isSpawnableCached = false;
    }

    //==========
    // PRIVATE FUNCTIONS

    private void CacheDynamicSettings()
    {
        if( null != mySpawnable )
        {
            isSpawnableCached = true;

            cacheScale = mySpawnable.transform.localScale;

            Messenger<Color>.Broadcast( mySpawnable.gameObject, MsgKeys.GetColor, ref cacheColor );
        }
    }
}
