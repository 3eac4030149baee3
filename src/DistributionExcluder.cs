/*
 * At Start, destroys every game object listed in AmazonObjects and iTunesObjects, then hands
 * GooglePlayAuthenticationButton to GUIManager as its social sign-in button. GooglePlayObjects and
 * the other two authentication buttons are left as they are.
 */
using UnityEngine;
using Com.Seltalio.Subwaysurfers;
using PlayerServices;

/// <summary>
/// Excludes game objects based on the target distribution platform.
/// </summary>
public class DistributionExcluder : MonoBehaviour 
{
	[Header("Google Play")]
	public GameObject GooglePlayAuthenticationButton;
	public GameObject[] GooglePlayObjects;
	
	
	[Header("Amazon App Store")]

    public GameObject AmazonAuthenticationButton;
	public GameObject[] AmazonObjects;
	
	
	[Header("iTunes")]
	
    public GameObject ITunesAuthenticationButton;
	public GameObject[] iTunesObjects;

	// Use this for initialization
	public void Start () 
	{
		DestroyExcludedObjects(AmazonObjects);
		DestroyExcludedObjects(iTunesObjects);
		GUIManager.instance.buttonSocialAuthenticate = GooglePlayAuthenticationButton;
	}

	private void OnEnable()
	{

	}

	private void OnDisable()
	{
	  
	}

	private void DestroyExcludedObjects(GameObject[] objectsToDestroy)
	{
		// An unassigned array is skipped rather than iterated.
		if(objectsToDestroy != null)
		{
			foreach (GameObject go in objectsToDestroy) 
			{
				Destroy(go);
			}
		}
	}
}
