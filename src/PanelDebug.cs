using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// utility for debugging input (uses EventTrigger component added to this gameobject)
/// </summary>
public class PanelDebug : MonoBehaviour {
	public Text textDebugInfo;
	public Text textLastPointerDown;
	public Text textPointerOver;


	//********************************* RUNTIME METHODS ***********************
	void Update () { 
		if( null != textDebugInfo ) {
			// Shows a live static value every frame, for checking input behavior on the device.
			textDebugInfo.text = "Soul.driftTargetTransformOverride: " + Soul.driftTargetTransformOverride;
		}
	}
}
