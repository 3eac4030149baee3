/*
 * Picks a random prefab. It returns null with a logged warning or error when the chosen slot is
 * empty or the prefab lacks a Collider, and null without logging when the array is null or empty.
 */
using UnityEngine;

public class SpawnableList : MonoBehaviour {

    public Spawnable[] spawnablePrefabs = null;

    public Spawnable GetRandomSpawnable()
    {
        if (null != spawnablePrefabs && spawnablePrefabs.Length > 0)
        {
            int randomIndex = 0;
            // The integer Range excludes its upper bound: with 3 prefabs it yields 0, 1 or 2.
            randomIndex = UnityEngine.Random.Range(0, spawnablePrefabs.Length);

            if (null == spawnablePrefabs[randomIndex])
            {
                Debug.LogWarning(gameObject.name + ": Spawnable prefab["+randomIndex.ToString()+"] was null, check array for missing/null prefabs.");
                return null;
            }

            if(null == spawnablePrefabs[randomIndex].gameObject.GetComponent<Collider>())
            {
                Debug.LogError(gameObject.name + ": Spawnable["+randomIndex.ToString()+"] must have a collider to be spawned.");
                return null;
            }

            return spawnablePrefabs[randomIndex];
        }

        return null;
    }
}
