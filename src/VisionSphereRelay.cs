using UnityEngine;

/// <summary>
/// On a peep's child trigger sphere: tells the peep (the parent) what entered its sight.
/// </summary>
public class VisionSphereRelay : MonoBehaviour {

	void OnTriggerEnter(Collider other) {
		if (null != transform.parent) {
			Messenger<Collider>.Broadcast(transform.parent.gameObject, MsgKeys.VisionSphereEntered, ref other, true);
		}
	}
}
