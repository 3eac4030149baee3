// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (Invoke, coroutines) and the message calls by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		internal bool awoken, started, onEnabled;
		internal virtual bool Enabled { get { return true; } }

		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

		// Called on each cloned component after Instantiate copied the fields, before Awake: stand-ins copy or reset
		// the state they keep in shared instances (collections, events).
		internal virtual void OnCloned() { }

		// Calls the most derived method of that name (any access, base classes too) taking these arguments.
		internal bool Call(string message, params object[] args)
		{
			var m = Find(GetType(), message, args.Length);
			if (m == null && args.Length == 1) { m = Find(GetType(), message, 0); args = null; }
			if (m == null) return false;
			Run(m, args != null && args.Length == 0 ? null : args);
			return true;
		}

		internal void Run(MethodInfo m, object[] args)
		{
			try { m.Invoke(this, args); }
			catch (TargetInvocationException x) { Host.Report(x.InnerException); }
			catch (ArgumentException x) { Host.Report(x); }
		}

		// Start, FixedUpdate and Update of this component's type (null where it has none), for the loop.
		MethodInfo[] loop;
		internal MethodInfo[] Loop { get { return loop ?? (loop = new[] { Find(GetType(), "Start", 0), Find(GetType(), "FixedUpdate", 0), Find(GetType(), "Update", 0) }); } }

		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static MethodInfo Find(Type type, string name, int argc)
		{
			MethodInfo r;
			if (methods.TryGetValue((type, name, argc), out r)) return r;
			for (var k = type; r == null && k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
				foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { r = m; break; }
			return methods[(type, name, argc)] = r;
		}
	}

	public class Behaviour : Component
	{
		internal bool on = true;
		internal override bool Enabled { get { return on; } }
		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				if (destroyed || !awoken || !gameObject.activeInHierarchy) return;
				if (value && !onEnabled) { onEnabled = true; Call("OnEnable"); }
				else if (!value && onEnabled) { onEnabled = false; Call("OnDisable"); }
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time) { Host.invokes.Add(new Host.Pending { owner = this, name = methodName, due = Time.time + time, seq = ++Host.seq }); }
		public void CancelInvoke(string methodName) { Host.invokes.RemoveAll(p => p.owner == this && p.name == methodName); }

		// Runs to the first yield now; then resumed by the loop. Deactivating or destroying the object stops it.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = this, routine = routine };
			Host.coroutines.Add(co);
			Host.Step(co);
			return co;
		}
	}

	public sealed class WaitForEndOfFrame { }
	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float resumeAt;
		internal int frame;
		internal bool done;
	}
}
