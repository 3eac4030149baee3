using UnityEngine;

/// <summary>
/// A pooled soul released by a dying peep. It drifts to a praying priest while one is set, else to the
/// horse's mouth; eaten by the mouth it broadcasts SoulConsumed, reaching a priest it is saved.
/// </summary>
public class Soul : MonoBehaviour {
	/// <summary>
	/// Set by a priest while it attacks; souls drift to it instead of the horse.
	/// </summary>
	public static Transform driftTargetTransformOverride;

	public float evilValue = 1f;
	public float driftSpeed = 20f;

	private bool isDrifting = false;

	//********************************* RUNTIME METHODS ***********************
	void Update() {
		if (!isDrifting) {
			return;
		}

		// The target is picked every frame, so souls turn back to the horse once the priest stops.
		Transform target = driftTargetTransformOverride;
		bool isSaved = (null != target);
		if (!isSaved && null != Horse.instance && null != Horse.instance.myMouth) {
			target = Horse.instance.myMouth.transform;
		}

		// No horse left to feed: the soul just goes back to the pool.
		if (null == target) {
			Despawn();
			return;
		}

		Vector3 toTarget = target.position - transform.position;
		float step = driftSpeed * Time.deltaTime;
		if (toTarget.magnitude > step) {
			transform.position += toTarget.normalized * step;
			return;
		}

		// Arrived: the listeners tell by the transform who took the soul.
		float value = evilValue;
		Vector3 soulPosition = transform.position;
		Messenger<float, Vector3, Transform>.BroadcastToAllListeners(isSaved ? MsgKeys.SoulSaved : MsgKeys.SoulConsumed, ref value, ref soulPosition, ref target);
		Despawn();
	}


	public void Spawn() {
		isDrifting = true;
	}


	void Despawn() {
		isDrifting = false;
		PoolBoss.Despawn(transform);
	}
}
