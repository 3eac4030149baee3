/*
 * Keeps a UI slider over a spawnable on screen and shows its hit points. Each frame it moves to
 * the spawnable's converted position and reads the hit point percent. Nothing is updated until
 * SetSpawnable is called.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// visualizes hit point progress for the spawnable
/// </summary>
public class PanelHitPoints : MonoBehaviour {
	public Slider progressBar;

	Spawnable mySpawnable;
	RectTransform myRectTransform;

	

	//********************************* RUNTIME METHODS ***********************
	void Awake () { 
		myRectTransform = GetComponent<RectTransform>();
	}


	void Update () { 
		UpdatePosition();
		UpdateValue();
	}


	public void SetSpawnable( Spawnable newSpawnable ) {
		mySpawnable = newSpawnable;

		// Only z is reset, so the panel lies flat on the canvas plane; x and y are set by
		// UpdatePosition on the next frame.
		Vector3 tempPosition = myRectTransform.localPosition;
		tempPosition.z = 0;
		myRectTransform.localPosition = tempPosition;
	}


	//********************************* PRIVATE METHODS ***********************
	void UpdatePosition() {
		if (null != mySpawnable) {
			// The world position is converted to an anchored position every frame, so the bar
			// follows a moving spawnable.
			myRectTransform.anchoredPosition = Utilities.ConvertGameObjectPositionToRectTransformAnchoredPosition(mySpawnable.transform.position);
		}
	}
	
	void UpdateValue() {
		if (null != mySpawnable && null != progressBar) {
			progressBar.value = mySpawnable.GetHitPointsAsPercent();
		}
	}
}
