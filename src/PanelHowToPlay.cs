/*
 * Shows one how-to-play tab at a time. Tab messages toggle a tab's visibility, and the next and
 * previous taps switch the matching toggle, wrapping around at both ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelHowToPlay : MonoBehaviour {

	public RectTransform[] rectsTabs;

	public ToggleGroup tabTogglesGroup;
	public Toggle[] toggles;

	int currentIndex = 0;



	//********************************* RUNTIME METHODS ***********************
	void OnEnable() {
		Messenger<int, bool>.AddListener(gameObject, MsgKeys.ToggleTab, OnToggleTab);
	}


	void OnDisable() {
		Messenger<int, bool>.RemoveListener(gameObject, MsgKeys.ToggleTab, OnToggleTab);
	}


	/// <summary>
	/// Out-of-range indices wrap: -1 becomes the last tab, and Length becomes 0. currentIndex is
	/// stored only when a tab turns on, so turning a tab off leaves it unchanged.
	/// </summary>
	public void OnToggleTab(ref int index, ref bool isOn) {
		if ( null != rectsTabs ) {
			//looping range check
			if( index < 0 ) {
				index = rectsTabs.Length - 1;
			}

			if( index >= rectsTabs.Length ) {
				index = 0;
			}


			rectsTabs[index].gameObject.SetActive(isOn);

			//store this as current index
			if( isOn ) {
				currentIndex = index;
			}
		}
	}


	public void OnTapNext() {
		int newIndex = currentIndex + 1;
		bool isNewOn = true;

		if( null != rectsTabs ) {
			// With 3 tabs and currentIndex 2, newIndex becomes 3 and wraps to 0; toggles is
			// indexed with the rectsTabs bound.
			if( newIndex >= rectsTabs.Length ) {
				newIndex = 0;
			}

			toggles[newIndex].isOn = isNewOn;
		}
	}


	public void OnTapPrevious() {
		int newIndex = currentIndex - 1;
		bool isNewOn = true;

		if( null != rectsTabs ) {
			if( newIndex < 0 ) {
				newIndex = rectsTabs.Length - 1;
			}

			toggles[newIndex].isOn = isNewOn;
		}
	}
}
