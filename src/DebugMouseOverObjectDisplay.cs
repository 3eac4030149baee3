using UnityEngine;

/// <summary>
/// Debug component; Start and Update are empty, so it does nothing.
/// </summary>
public class DebugMouseOverObjectDisplay : MonoBehaviour 
{
	Ray ray;
	RaycastHit hit;
	// Use this for initialization
	public void Start () 
	{
	
	}
	
	// Update is called once per frame
	public void Update () 
	{
	}		
}
