// Stand-in for the Unity engine: the player loop (driven by the host through Host), Time, Invoke and coroutine scheduling.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		static float scale = 1f;
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
		internal static int frame;
		internal static double total, real;
		internal const float Slack = 1e-4f;
	}

	// Host side: the example and tests build objects, then step the loop with Frame/Run.
	public static class Host
	{
		/// <summary>
		/// Each frame lasts exactly 0.02 s of real time in this stub, while in Unity frame length
		/// varies with the machine.
		/// </summary>
		internal const float FrameTime = 0.02f;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Pending> invokes = new List<Pending>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static long seq;
		internal class Pending { internal MonoBehaviour owner; internal string name; internal float due; internal long seq; }

		// Exceptions thrown by scripts during callbacks: printed like the engine's console, and kept here.
		public static readonly List<Exception> Exceptions = new List<Exception>();
		internal static IEnumerable<GameObject> AllObjects { get { return objects.ToArray(); } }

		public static void Reset()
		{
			for (int i = 0; i < 4 && objects.Count > 0; i++)
				foreach (var g in objects.ToArray()) if (g.transform.par == null) g.DestroyNow();
			pendingDestroys.Clear();
			invokes.Clear();
			coroutines.Clear();
			unstarted.Clear();
			Exceptions.Clear();
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
			Time.total = Time.real = 0;
			Time.frame = 0;
			Time.timeScale = 1f;
			Random.Reseed();
		}

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Round(seconds / FrameTime); n > 0; n--) Frame();
		}

		// One frame: starts, fixed step (FixedUpdate, physics; skipped while paused), Update, due Invokes,
		// coroutines, WaitForEndOfFrame, pending destroys.
		public static void Frame()
		{
			Time.frame++;
			Time.real += FrameTime;
			Time.realtimeSinceStartup = (float)Time.real;
			float dt = FrameTime * Time.timeScale;
			Time.total += dt;
			Time.time = (float)Time.total;
			Starts();
			// One fixed step runs per frame whenever timeScale is above zero, whatever its value,
			// and it moves physics by an unscaled 0.02 s. Unity instead runs fixed steps as scaled
			// time builds up, so at timeScale 0.5 it runs about one fixed step every second 0.02 s
			// frame.
			if (Time.timeScale > 0f)
			{
				Time.deltaTime = FrameTime;
				Each(1);
				Physics.Step(FrameTime);
			}
			Time.deltaTime = dt;
			Starts();
			Each(2);
			var dueInvokes = invokes.FindAll(p => p.due <= Time.time + Time.Slack);
			dueInvokes.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
			foreach (var p in dueInvokes)
				if (invokes.Remove(p) && p.owner && !p.owner.Call(p.name))
					Debug.LogError("Trying to Invoke method: " + p.owner.GetType().Name + "." + p.name + " couldn't be called.");
			Resume(false);
			Resume(true);
			for (int guard = 0; guard < 8; guard++)
			{
				var due = pendingDestroys.FindAll(p => p.Value <= Time.time + Time.Slack);
				if (due.Count == 0) break;
				pendingDestroys.RemoveAll(p => p.Value <= Time.time + Time.Slack);
				foreach (var p in due) Object.DestroyImmediate(p.Key);
			}
		}

		public static void ApplicationPause(bool paused) { Tell("OnApplicationPause", paused); }
		public static void ApplicationQuit() { Tell("OnApplicationQuit"); }

		static void Tell(string message, params object[] args)
		{
			foreach (var g in objects.ToArray()) if (g.activeInHierarchy) Dispatch(g, message, args);
		}

		// Engine messages (triggers, particle triggers, ...) to every component of the object that defines them,
		// disabled behaviours included.
		internal static void Dispatch(GameObject g, string message, params object[] args)
		{
			foreach (var c in g.components.ToArray()) if (!c.destroyed) c.Call(message, args);
		}

		static bool Live(Component c) { return !c.destroyed && c.Enabled && c.gameObject.activeInHierarchy; }

		internal static readonly List<Component> unstarted = new List<Component>();
		static readonly List<Component> batch = new List<Component>();

		// Start once, before the first FixedUpdate/Update, for awoken components that are enabled and active.
		static void Starts()
		{
			foreach (var c in unstarted.ToArray())
				if (c.destroyed) unstarted.Remove(c);
				else if (Live(c))
				{
					unstarted.Remove(c);
					c.started = true;
					if (c.Loop[0] != null) c.Run(c.Loop[0], null);
				}
		}

		static void Each(int phase)
		{
			batch.Clear();
			foreach (var g in objects)
				if (g.activeInHierarchy)
					foreach (var c in g.components)
						if (c.started && c.Loop[phase] != null) batch.Add(c);
			foreach (var c in batch.ToArray()) if (Live(c)) c.Run(c.Loop[phase], null);
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			var at = (e.StackTrace ?? "").Split('\n')[0].Trim();
			Console.WriteLine(e.GetType().Name + ": " + e.Message + " " + at);
		}

		internal static void Forget(Component c)
		{
			invokes.RemoveAll(p => p.owner == c);
			StopCoroutines(null, c);
		}

		internal static void StopCoroutines(GameObject g, Component c)
		{
			foreach (var co in coroutines) if (co.owner == c || (g != null && co.owner.gameObject == g)) co.done = true;
			coroutines.RemoveAll(co => co.done);
		}

		static void Resume(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				bool eof = co.wait is WaitForEndOfFrame;
				if (eof != endOfFrame) continue;
				if (!eof && co.frame == Time.frame) continue;
				if (co.wait is WaitForSeconds && Time.time + Time.Slack < co.resumeAt) continue;
				Step(co);
			}
			coroutines.RemoveAll(co => co.done);
		}

		// Runs the coroutine to its next yield.
		internal static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Report(e); co.done = true; return; }
			if (co.done) return;
			if (!more) { co.done = true; return; }
			co.wait = co.routine.Current;
			co.frame = Time.frame;
			if (co.wait is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
		}
	}
}
