/*
 * Destroys its whole game object as soon as Awake runs.
 */
using UnityEngine;

public class DestroyOnAwake : MonoBehaviour
{
    void Awake()
    {
        Destroy(gameObject);
    }
}
