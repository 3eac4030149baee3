// Stand-in for the 2D bone animation plug-in: named clips with a length, looping and user triggers
// (time, tag, bone); the playing clip advances with scaled time and calls the registered delegates as
// it passes each trigger. Cross-fades switch at once. Play/CrossFade of the clip already playing goes
// on without rewinding. A trigger given no bone reports the animation's own transform.
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves {
	public class UserTriggerEvent {
		public string tag;
		public Transform boneTransform;
	}

	public delegate void UserTriggerDelegate(UserTriggerEvent triggerEvent);

	public class BoneClip {
		public string name;
		public float length;
		public bool loop;
		public float speed = 1f;
		internal List<(float time, string tag, int bone)> triggers = new List<(float, string, int)>();
	}

	public class BoneAnimation : MonoBehaviour {
		List<BoneClip> clips = new List<BoneClip>();
		List<Transform> bones = new List<Transform>();
		UserTriggerDelegate userTriggers;
		int playing = -1, version;
		float time;
		bool fresh;

		public BoneClip this[string name] { get { return clips.Find(c => c.name == name); } }

		public void AddClip(string name, float length, bool loop) {
			clips.Add(new BoneClip { name = name, length = length, loop = loop });
		}

		public void AddUserTrigger(string clip, float time, string tag, Transform bone = null) {
			BoneClip c = this[clip] ?? throw new System.ArgumentException("No bone animation clip " + clip);
			if (null != bone) bones.Add(bone);
			c.triggers.Add((time, tag, null == bone ? -1 : bones.Count - 1));
			c.triggers.Sort((a, b) => a.time.CompareTo(b.time));
		}

		public void RegisterUserTriggerDelegate(UserTriggerDelegate del) { userTriggers += del; }

		public void Play(string name, PlayMode mode = PlayMode.StopAll) {
			int i = clips.FindIndex(c => c.name == name);
			if (i < 0 || i == playing) return;
			playing = i;
			time = 0f;
			fresh = true;
			version++;
		}

		public void CrossFade(string name, float fadeLength, PlayMode mode) { Play(name, mode); }

		public void Stop() {
			playing = -1;
			time = 0f;
			version++;
		}

		void Update() {
			if (playing < 0) return;
			BoneClip c = clips[playing];
			float lo = fresh ? float.MinValue : time + Time.Slack, to = time + Time.deltaTime * c.speed;
			fresh = false;
			while (true) {
				bool end = to >= c.length - Time.Slack;
				time = end ? c.length : to;
				if (!Fire(c, lo, end ? float.MaxValue : to + Time.Slack)) return;
				if (!end) return;
				if (!c.loop || c.length <= 0f) { Stop(); return; }
				lo = float.MinValue;
				to -= c.length;
			}
		}

		// Fires the triggers with lo <= time < hi; false when a delegate started, switched or stopped a clip.
		bool Fire(BoneClip c, float lo, float hi) {
			int v = version;
			foreach (var t in c.triggers.ToArray()) {
				if (t.time < lo || t.time >= hi) continue;
				userTriggers?.Invoke(new UserTriggerEvent { tag = t.tag, boneTransform = t.bone < 0 ? transform : bones[t.bone] });
				if (v != version) return false;
			}
			return true;
		}

		internal override void OnCloned() {
			clips = clips.ConvertAll(c => new BoneClip { name = c.name, length = c.length, loop = c.loop, speed = c.speed, triggers = new List<(float, string, int)>(c.triggers) });
			userTriggers = null;
		}
	}
}
