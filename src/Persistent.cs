using UnityEngine;

/// <summary>
/// Keeps its GameObject alive when a new scene is loaded.
/// </summary>
public class Persistent : MonoBehaviour 
{
	// Use this for initialization
	public void Awake () 
    {
        // Unity applies this only to a root object, so the component should sit on a root object.
        DontDestroyOnLoad(gameObject);
	}
}
