// Stand-in for the Unity engine: legacy Animation and Animator. Nothing is drawn; a played clip runs for its
// length (scaled time). An Animator state plays for the length the scene gives it
// (AddState, host-side) and at its end sends each of its animation events to its object by SendMessage.
// Playing or cross-fading a clip stops the others of its layer at once; Animator.Play always starts the state over.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public bool enabled;
		public int layer;
		public WrapMode wrapMode;
		internal float time;
		internal AnimationState Copy() => (AnimationState)MemberwiseClone();
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] => states.Find(s => s.name == name);
		public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clip = clip });
		}

		public void RemoveClip(AnimationClip clip) => states.RemoveAll(s => s.clip == clip);
		public AnimationClip GetClip(string name) => this[name]?.clip;
		public bool IsPlaying(string name) => this[name]?.enabled == true;

		public bool Play()
		{
			if (null == clip) return false;
			if (null == this[clip.name]) AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (null == state) return false;
			foreach (AnimationState s in states)
				if (s != state && s.layer == state.layer) Stop(s);
			if (!state.enabled) state.time = 0f;
			state.enabled = true;
			return true;
		}

		public void CrossFade(string animation) => Play(animation);

		public void Stop() => states.ForEach(Stop);
		public void Stop(string name) { AnimationState s = this[name]; if (null != s) Stop(s); }
		void Stop(AnimationState s) { s.enabled = false; s.time = 0f; }

		void Update()
		{
			foreach (AnimationState s in states.ToArray())
			{
				if (!s.enabled) continue;
				s.time += Time.deltaTime;
				if (s.time >= s.clip.length) Stop(s);
			}
		}

		internal override void OnCloned() => states = states.ConvertAll(s => s.Copy());
	}

	public class Animator : Behaviour
	{
		class State { public float length; public string[] events; }
		Dictionary<string, State> states = new Dictionary<string, State>();
		State current;
		float time;

		public void AddState(string state, float length, params string[] endEvents) => states[state] = new State { length = length, events = endEvents };

		public void Play(string stateName)
		{
			states.TryGetValue(stateName, out current);
			time = 0f;
		}

		void Update()
		{
			if (null == current || (time += Time.deltaTime) < current.length) return;
			State ended = current;
			current = null;
			foreach (string e in ended.events) gameObject.SendMessage(e);
		}

		internal override void OnCloned() => states = new Dictionary<string, State>(states);
	}
}
