using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On each how-to-play toggle: sends ToggleTab with the toggle's tab index and state to the panel
/// whenever the toggle changes.
/// </summary>
public class ToggleTabRelay : MonoBehaviour {
	public PanelHowToPlay panelHowToPlay;
	public int tabIndex;

	void Awake() {
		GetComponent<Toggle>().onValueChanged.AddListener(OnValueChanged);
	}

	void OnValueChanged(bool isOn) {
		// A copy, since the panel may wrap the index it is given.
		int index = tabIndex;
		Messenger<int, bool>.Broadcast(panelHowToPlay.gameObject, MsgKeys.ToggleTab, ref index, ref isOn);
	}
}
