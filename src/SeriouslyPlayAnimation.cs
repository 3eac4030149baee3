using UnityEngine;

public class SeriouslyPlayAnimation : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        // Requires an Animation component on this object, else it throws.
        GetComponent<Animation>().Play();
	}
}
