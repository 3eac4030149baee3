// Stand-in for the Unity engine: Transform (local values composed through the parents) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp, ls = Vector3.one;
		internal Quaternion lr = Quaternion.identity;
		internal Transform par;
		internal readonly List<Transform> kids = new List<Transform>();

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value.Normalized(); } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 position
		{
			get { return par == null ? lp : par.TransformPoint(lp); }
			set { lp = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return par == null ? lr : par.rotation * lr; }
			set { var q = value.Normalized(); lr = par == null ? q : Quaternion.Inverse(par.rotation) * q; }
		}
		/// <summary>
		/// Multiplies the scales axis by axis, ignoring rotation; Unity's lossyScale is read from
		/// the world matrix, so it differs under a rotated, non-uniformly scaled parent.
		/// </summary>
		public Vector3 lossyScale { get { return par == null ? ls : Vector3.Scale(par.lossyScale, ls); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			var q = lp + lr * Vector3.Scale(ls, p);
			return par == null ? q : par.TransformPoint(q);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var q = Quaternion.Inverse(lr) * ((par == null ? p : par.InverseTransformPoint(p)) - lp);
			return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent { get { return par; } set { SetParent(value); } }
		void SetParent(Transform p)
		{
			if (p == null) p = null;
			if (p == par) return;
			for (var a = p; a != null; a = a.par)
				if (a == this) { Debug.LogError("Cannot parent " + name + " under its own child"); return; }
			bool was = gameObject.activeInHierarchy;
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			Attach(p);
			position = wp;
			rotation = wr;
			var s = p == null ? Vector3.one : p.lossyScale;
			ls = new Vector3(Div(wsc.x, s.x), Div(wsc.y, s.y), Div(wsc.z, s.z));
			gameObject.ActiveChanged(was);
		}
		internal void Attach(Transform p)
		{
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
		}

		public Transform root { get { return par == null ? this : par.root; } }
		public int childCount { get { return kids.Count; } }
		/// <summary>
		/// Walks a copy taken when the loop starts, so reparenting inside the loop changes nothing
		/// visited; Unity's enumerator reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }

		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition)
		{
			var d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, Vector3.up);
		}
	}

	// A UI object's transform: anchoredPosition is the local x/y (anchors at the parent's pivot); the rect is
	// sizeDelta around the pivot (centre).
	public class RectTransform : Transform
	{
		Vector2 size = new Vector2(100f, 100f), pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(lp.x, lp.y); }
			set { lp = new Vector3(value.x, value.y, lp.z); }
		}
		public Vector2 sizeDelta { get { return size; } set { size = value; } }

		// Bottom left, top left, top right, bottom right, in world space.
		public void GetWorldCorners(Vector3[] corners)
		{
			float x0 = -pivot.x * size.x, y0 = -pivot.y * size.y, x1 = x0 + size.x, y1 = y0 + size.y;
			corners[0] = TransformPoint(new Vector3(x0, y0, 0f));
			corners[1] = TransformPoint(new Vector3(x0, y1, 0f));
			corners[2] = TransformPoint(new Vector3(x1, y1, 0f));
			corners[3] = TransformPoint(new Vector3(x1, y0, 0f));
		}
	}
}
