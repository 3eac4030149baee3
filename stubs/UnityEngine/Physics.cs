// Stand-in for the Unity engine: physics queries, rigidbody motion and trigger contacts.
// Colliders are world AABBs (centre through the transform, extents by world scale, rotation ignored); overlaps compare the full 3D
// bounds as the engine does, so a trigger must reach the depth (z) of what it should touch.
// Trigger pairs need one trigger; colliders on one object or under one Rigidbody never pair.
// Rigidbodies have no gravity or drag (the game is top-down).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { Collide = 2 }

	public static class Physics
	{
		static List<(Collider, Collider)> order = new List<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> live = new HashSet<(Collider, Collider)>();

		static List<Collider> Live()
		{
			List<Collider> all = new List<Collider>();
			foreach (GameObject go in new List<GameObject>(Host.AllObjects))
				if (go.activeInHierarchy)
					foreach (Collider c in go.GetComponents<Collider>())
						if (c.enabled) all.Add(c);
			return all;
		}

		static bool Valid(Collider c) { return null != c && c.enabled && c.gameObject.activeInHierarchy; }

		static bool Touch(Collider a, Collider b, Bounds p, Bounds q)
		{
			if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) return false;
			Vector3 d = p.center - q.center, e = p.extents + q.extents;
			if (Mathf.Abs(d.x) > e.x || Mathf.Abs(d.y) > e.y || Mathf.Abs(d.z) > e.z) return false;
			Rigidbody ra = a.attachedRigidbody;
			return null == ra || ra != b.attachedRigidbody;
		}

		internal static void Drop(Collider c) { live.RemoveWhere(p => p.Item1 == (object)c || p.Item2 == (object)c); }

		static void Send(Collider a, Collider b, string msg)
		{
			if (!Valid(a) || !Valid(b)) return;
			Host.Dispatch(a.gameObject, msg, b);
			if (Valid(a) && Valid(b)) Host.Dispatch(b.gameObject, msg, a);
		}

		internal static void Step(float dt)
		{
			foreach (GameObject go in new List<GameObject>(Host.AllObjects))
				if (go.activeInHierarchy)
					foreach (Rigidbody rb in go.GetComponents<Rigidbody>()) rb.Step(dt);
			// Sweep along x: only boxes whose x ranges overlap are compared.
			List<(Collider c, Bounds b)> all = Live().ConvertAll(c => (c, c.bounds));
			all.Sort((p, q) => p.b.min.x.CompareTo(q.b.min.x));
			List<(Collider, Collider)> now = new List<(Collider, Collider)>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count && all[j].b.min.x <= all[i].b.max.x; j++)
				{
					Collider a = all[i].c, b = all[j].c;
					if (Touch(a, b, all[i].b, all[j].b)) now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
				}
			List<(Collider, Collider)> old = order;
			HashSet<(Collider, Collider)> was = live;
			order = now;
			live = new HashSet<(Collider, Collider)>(now);
			foreach ((Collider a, Collider b) in old)
				if (was.Contains((a, b)) && !live.Contains((a, b))) Send(a, b, "OnTriggerExit");
			foreach ((Collider a, Collider b) in now)
				if (live.Contains((a, b))) Send(a, b, was.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
		}

		// Triggers are hit too.
		static IEnumerable<Collider> Query(int layerMask)
		{
			foreach (Collider c in Live())
				if (0 != (layerMask & (1 << c.gameObject.layer))) yield return c;
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask)
		{
			foreach (Collider c in Query(layerMask))
				if (c.Gap(position) <= radius) return true;
			return false;
		}

		// Whether a sphere moved from origin along direction hits a collider; colliders the sphere already
		// overlaps at the origin are not reported (as in the engine).
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			hitInfo = default(RaycastHit);
			direction = direction.normalized;
			if (direction == Vector3.zero) return false;
			if (float.IsInfinity(maxDistance)) maxDistance = 1e6f;
			foreach (Collider c in Query(layerMask))
			{
				if (c.Gap(origin) <= radius) continue;
				// Distance to a convex shape along a line is convex: find its minimum and compare it with the radius.
				float lo = 0f, hi = maxDistance;
				for (int k = 0; k < 100; k++)
				{
					float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
					if (c.Gap(origin + direction * m1) <= c.Gap(origin + direction * m2)) hi = m2; else lo = m1;
				}
				if (c.Gap(origin + direction * lo) <= radius) return true;
			}
			return false;
		}
	}

	public class Collider : Component
	{
		bool on = true;
		public bool enabled { get { return on; } set { on = value; if (!value) Physics.Drop(this); } }
		public bool isTrigger;

		void OnDisable() { Physics.Drop(this); }

		internal Vector3 WorldCenter() { return transform.position; }

		internal virtual Vector3 Extents() { return Vector3.zero; }

		public Bounds bounds { get { return new Bounds(WorldCenter(), Extents() * 2f); } }

		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; null != t; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (null != rb) return rb;
				}
				return null;
			}
		}

		internal virtual Vector3 Closest(Vector3 p)
		{
			Bounds b = bounds;
			Vector3 lo = b.min, hi = b.max;
			return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
		}

		internal float Gap(Vector3 p) { return Vector3.Distance(p, Closest(p)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		internal override Vector3 Extents()
		{
			Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		float WorldRadius()
		{
			Vector3 s = transform.lossyScale;
			return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
		}

		internal override Vector3 Extents() { float r = WorldRadius(); return new Vector3(r, r, r); }

		internal override Vector3 Closest(Vector3 p)
		{
			Vector3 c = WorldCenter(), d = p - c;
			float r = WorldRadius();
			return d.magnitude <= r ? p : c + d.normalized * r;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
		Vector3 accel;

		// A force on a body of unit mass.
		public void AddForce(Vector3 force) { accel += force; }

		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				velocity += accel * dt;
				transform.position += velocity * dt;
			}
			accel = Vector3.zero;
		}
	}
}
