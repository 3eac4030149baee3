// Stand-in for the Unity engine: GameObject (components, activation in the hierarchy, lifecycle calls, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool selfActive;
		/// <summary>
		/// Any int is accepted here, while Unity reports an error for a layer outside 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string can be stored here, while Unity throws when a tag that is not defined is
		/// assigned.
		/// </summary>
		public string tag = "Untagged";

		// A UI object: new GameObject(name, typeof(RectTransform)) or AddComponent<RectTransform>() on it later.
		public GameObject(string name = "New Game Object", params Type[] components)
			: this(name, Array.IndexOf(components ?? Type.EmptyTypes, typeof(RectTransform)) >= 0, true)
		{
			foreach (var t in components ?? Type.EmptyTypes) if (t != typeof(RectTransform)) AddComponent(t);
		}

		internal GameObject(string name, bool rect, bool active)
		{
			this.name = name;
			selfActive = active;
			var t = rect ? new RectTransform() : new Transform();
			t.gameObject = this;
			components.Add(t);
			Host.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return selfActive && !destroyed && (transform.par == null || transform.par.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (selfActive == value || destroyed) return;
			bool was = activeInHierarchy;
			selfActive = value;
			ActiveChanged(was);
		}

		internal void ActiveChanged(bool was)
		{
			if (was == activeInHierarchy) return;
			if (was) Deactivate(); else Activate();
		}

		// Parent first, then children; each component gets Awake (once) then OnEnable.
		void Activate()
		{
			foreach (var c in components.ToArray())
			{
				if (!activeInHierarchy) return;
				if (c.destroyed) continue;
				if (!c.awoken) Awake(c);
				if (!c.onEnabled && c.Enabled && !c.destroyed && activeInHierarchy) { c.onEnabled = true; c.Call("OnEnable"); }
			}
			foreach (var t in transform.kids.ToArray())
				if (activeInHierarchy && t.gameObject.selfActive && t.par == transform) t.gameObject.Activate();
		}

		static void Awake(Component c)
		{
			c.awoken = true;
			Host.unstarted.Add(c);
			c.Call("Awake");
		}

		void Deactivate()
		{
			Host.StopCoroutines(this, null);
			foreach (var c in components.ToArray())
				if (c.onEnabled && !c.destroyed) { c.onEnabled = false; c.Call("OnDisable"); }
			foreach (var t in transform.kids.ToArray())
				if (t.gameObject.selfActive) t.gameObject.Deactivate();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			var c = Attach(type);
			if (activeInHierarchy && !(c is Transform))
			{
				Awake(c);
				if (c.Enabled && !c.destroyed && activeInHierarchy) { c.onEnabled = true; c.Call("OnEnable"); }
			}
			return c;
		}

		// Adds a component without lifecycle calls; a Transform type replaces the object's transform.
		internal Component Attach(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				var old = transform;
				if (type.IsInstanceOfType(old)) return old;
				var t = (Transform)Activator.CreateInstance(type, true);
				t.gameObject = this;
				t.lp = old.lp; t.lr = old.lr; t.ls = old.ls; t.par = old.par;
				if (t.par != null) t.par.kids[t.par.kids.IndexOf(old)] = t;
				t.kids.AddRange(old.kids);
				foreach (var k in t.kids) k.par = t;
				components[0] = t;
				old.destroyed = true;
				return t;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			if (c.destroyed) return;
			if (c.onEnabled) { c.onEnabled = false; c.Call("OnDisable"); }
			if (c.awoken) c.Call("OnDestroy");
			c.destroyed = true;
			components.Remove(c);
			Host.Forget(c);
		}

		internal void DestroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) Deactivate();
			Destroyed();
			var p = transform.par;
			if (p != null) p.kids.Remove(transform);
			transform.par = null;
		}

		void Destroyed()
		{
			foreach (var c in components.ToArray()) if (c.awoken && !c.destroyed) c.Call("OnDestroy");
			foreach (var t in transform.kids.ToArray()) t.gameObject.Destroyed();
			foreach (var c in components) { c.destroyed = true; Host.Forget(c); }
			destroyed = true;
			Host.objects.Remove(this);
		}

		public T GetComponent<T>()
		{
			foreach (var c in components) if (c is T r) return r;
			return default(T);
		}
		public T[] GetComponents<T>()
		{
			var r = new List<T>();
			foreach (var c in components) if (c is T t) r.Add(t);
			return r.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var r = GetComponentsInChildren<T>(includeInactive);
			return r.Length > 0 ? r[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var r = new List<T>();
			Collect(r, includeInactive);
			return r.ToArray();
		}
		void Collect<T>(List<T> r, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in components) if (c is T t) r.Add(t);
			foreach (var k in transform.kids) k.gameObject.Collect(r, includeInactive);
		}

		// Messages reach every MonoBehaviour on the object (disabled ones too); BroadcastMessage skips inactive objects.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Send(string name, object value)
		{
			bool any = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) any |= value == null ? c.Call(name) || c.Call(name, (object)null) : c.Call(name, value);
			return any;
		}
		bool Broadcast(string name, object value)
		{
			if (!activeInHierarchy) return false;
			bool any = Send(name, value);
			foreach (var k in transform.kids.ToArray()) any |= k.gameObject.Broadcast(name, value);
			return any;
		}

		/// <summary>
		/// A tag that is not defined gives null here, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (var g in Host.objects) if (g.tag == tag && g.activeInHierarchy) return g;
			return null;
		}
	}
}
