/*
 * At Start, sizes this object's BoxCollider to the camera's orthographic view plus per-axis
 * padding; it does nothing without both.
 */
using UnityEngine;

public class SizeColliderToCamera : MonoBehaviour 
{
    public Vector3 additionalSizing = Vector3.zero;
    public Camera cameraToMatch;

    BoxCollider myCollider;

	// Use this for initialization
	public void Start () 
    {
        myCollider = GetComponent<BoxCollider>();
        if (null != myCollider && null != cameraToMatch)
        {
            float top = cameraToMatch.orthographicSize;
            // Half-height times aspect ratio: size 5 at 1920x1080 gives about 8.89, so the
            // collider is about 17.78 by 10 before padding.
            float right = top * Screen.width / Screen.height;

            Vector3 colliderSize = Vector3.zero;
            colliderSize.x = right * 2f + additionalSizing.x;
            colliderSize.y = top * 2f + additionalSizing.y;
            colliderSize.z = additionalSizing.z;

            myCollider.size = colliderSize;
        }
	}
}
