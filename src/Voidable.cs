using UnityEngine;

/// <summary>
/// Void state of a city block, set by the SetVoidState message the block sends. Turning void plays
/// GameManager's void effects (the water one on a block tagged "water").
/// </summary>
public class Voidable : MonoBehaviour {
	public bool isVoid;

	private BasicEffect fxVoid;

	void OnEnable() {
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetVoidState, OnSetVoidState);
	}

	void OnDisable() {
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetVoidState, OnSetVoidState);
	}

	/// <summary>
	/// The block's area in the XY plane, from its collider's bounds; 0 without a collider.
	/// </summary>
	public float GetSurfaceArea() {
		Collider myCollider = GetComponent<Collider>();
		if (null == myCollider) {
			return 0f;
		}
		Vector3 size = myCollider.bounds.size;
		return size.x * size.y;
	}

	void OnSetVoidState(ref bool newVoidState) {
		if (newVoidState && !isVoid) {
			BasicEffect.PlayEffect(gameObject, GameManager.instance.FXVoidBurst);
			fxVoid = BasicEffect.PlayEffect(gameObject, gameObject.HasTag("water") ? GameManager.instance.FXVoidWater : GameManager.instance.FXVoidBlock);
		}
		else if (!newVoidState) {
			// A block made whole again for a new round drops its void effect.
			BasicEffect.StopEffect(fxVoid);
			fxVoid = null;
		}
		isVoid = newVoidState;
	}
}
