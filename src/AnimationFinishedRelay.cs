using UnityEngine;

/// <summary>
/// Sits beside an Animator: the animation event at the end of a clip calls OnAnimationFinished, which
/// sends Finished, with this object as the sender, to the receiver (a building, the curtains panel).
/// </summary>
public class AnimationFinishedRelay : MonoBehaviour {
	public GameObject receiver;

	public void OnAnimationFinished() {
		if (null != receiver) {
			GameObject sender = gameObject;
			Messenger<GameObject>.Broadcast(receiver, MsgKeys.Finished, ref sender);
		}
	}
}
