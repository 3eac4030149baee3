// Stand-in for the object pooling plug-in: despawned instances are kept inactive per prefab and reused
// by the next Spawn of that prefab; spawns and despawns are told to the instance and its children.
using System.Collections.Generic;
using UnityEngine;

public static class PoolBoss {
	static readonly Dictionary<Transform, List<Transform>> free = new Dictionary<Transform, List<Transform>>();
	static readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();

	public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) {
		if (null == prefab) return null;
		if (!free.TryGetValue(prefab, out List<Transform> list)) free[prefab] = list = new List<Transform>();
		list.RemoveAll(t => null == t);
		Transform inst;
		if (list.Count > 0) {
			inst = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			inst.position = position;
			inst.rotation = rotation;
		} else {
			inst = Object.Instantiate(prefab, position, rotation);
			prefabOf[inst] = prefab;
		}
		inst.gameObject.SetActive(true);
		inst.gameObject.BroadcastMessage("OnSpawned", null, SendMessageOptions.DontRequireReceiver);
		return inst;
	}

	// An object that did not come from Spawn is only deactivated.
	public static void Despawn(Transform inst) {
		if (null == inst) return;
		inst.gameObject.BroadcastMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
		inst.gameObject.SetActive(false);
		if (prefabOf.TryGetValue(inst, out Transform prefab) && !free[prefab].Contains(inst)) free[prefab].Add(inst);
	}
}
