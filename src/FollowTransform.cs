/*
 * Copies a target's world position onto this object on the chosen axes each Update, leaving
 * unfollowed axes where they are. SetFollowTarget swaps the target and snaps at once; subclasses
 * can override Awake, Update or UpdateTargetPosition.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour {

    public bool followX = true;
    public bool followY = true;
    public bool followZ = true;

    public Transform m_FollowTarget;

    protected Transform myTransform;

	protected virtual void Awake () 
    {
        myTransform = transform;
	}

    protected virtual void Update()
    {
        UpdateTargetPosition();
    }

    public void SetFollowTarget(Transform FollowTarget)
    {
        m_FollowTarget = FollowTarget;
        UpdateTargetPosition();
    }

    /// <summary>
    /// With no target nothing moves; e.g. followY false keeps this object's own y while x and z
    /// copy the target.
    /// </summary>
    protected virtual void UpdateTargetPosition()
    {
        if (m_FollowTarget != null)
        {
            Transform myTransform    = this.myTransform;
            Vector3   currentPosition = myTransform.position;
            Vector3   followPosition = m_FollowTarget.transform.position;

            if (followX) currentPosition.x = followPosition.x;
            if (followY) currentPosition.y = followPosition.y;
            if (followZ) currentPosition.z = followPosition.z;

            myTransform.position = currentPosition;
        }
    }

}
