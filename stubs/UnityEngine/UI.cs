// Stand-in for the Unity engine's UI (UnityEngine.UI) and events (UnityEngine.Events). Nothing is drawn:
// graphics hold their colour and text, controls their state. CrossFadeAlpha sets the target alpha at once.
// Turning a Toggle on turns off the other enabled toggles under the same root that share its ToggleGroup;
// the last one on stays on. Each change calls onValueChanged.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
		internal UnityEvent Copy() => new UnityEvent { calls = new List<UnityAction>(calls) };
	}

	public class UnityEvent<T0>
	{
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
		internal UnityEvent<T0> Copy() => new UnityEvent<T0> { calls = new List<UnityAction<T0>>(calls) };
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color.a = alpha;
	}

	public class Text : Graphic { public string text = ""; }
	public class Image : Graphic { public Sprite sprite; }

	public class Button : Behaviour
	{
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent();
		internal override void OnCloned() => onClick = onClick.Copy();
	}

	public class Slider : Behaviour
	{
		float v;
		public float value { get => v; set => v = Mathf.Clamp01(value); }
	}

	public class ToggleGroup : Behaviour { }

	public class Toggle : Behaviour
	{
		public ToggleGroup group;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		bool on;

		public bool isOn
		{
			get => on;
			set
			{
				if (on == value) return;
				Toggle[] others = null == group ? new Toggle[0] : System.Array.FindAll(transform.root.GetComponentsInChildren<Toggle>(), t => t != this && t.group == group && t.enabled);
				if (!value && null != group && !System.Array.Exists(others, t => t.on)) return;
				on = value;
				if (on) foreach (Toggle t in others) t.isOn = false;
				onValueChanged.Invoke(on);
			}
		}

		internal override void OnCloned() => onValueChanged = onValueChanged.Copy();
	}
}
