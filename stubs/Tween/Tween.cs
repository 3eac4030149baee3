// Stand-in for the UI tween plug-in: a tween runs over its duration in unscaled time (it also plays
// while the game is paused), samples its value from 0 to 1 and calls onFinished at the end.
// TweenClearColor fades the background colour of the camera on its object from `from` to `to`.
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class TweenMain : MonoBehaviour {
		public float duration = 1f;
		public UnityEvent onFinished = new UnityEvent();
		bool playing;
		float factor, last;

		public void ResetToBeginning() {
			factor = 0f;
			Sample(0f);
		}

		public void Play() {
			playing = enabled = true;
			last = Time.realtimeSinceStartup;
		}

		void Update() {
			if (!playing) return;
			float now = Time.realtimeSinceStartup;
			factor = duration > 0f ? Mathf.Min(1f, factor + (now - last) / duration) : 1f;
			last = now;
			Sample(factor);
			if (factor < 1f) return;
			playing = false;
			onFinished.Invoke();
		}

		protected virtual void Sample(float factor) { }

		internal override void OnCloned() { onFinished = onFinished.Copy(); }
	}

	public class TweenClearColor : TweenMain {
		public Color from, to;

		protected override void Sample(float factor) {
			Camera cam = GetComponent<Camera>();
			if (null != cam) cam.backgroundColor = Color.Lerp(from, to, factor);
		}
	}
}
