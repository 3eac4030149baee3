/*
 * Paints every listed sprite with one shared random preset color at Start and again whenever
 * ApplyDynamicColor is called, as Building does on respawn.
 */
using UnityEngine;

public class DynamicColor : MonoBehaviour {
	public ColorPresets colorOptions;
	public SpriteRenderer[] spritesToColorDynamically;
	
	void Start() {
		ApplyDynamicColor();
	}
	
	public void ApplyDynamicColor() {
		if(null != colorOptions && spritesToColorDynamically != null) {
			Color dynamicColor = colorOptions.getRandomColor();
			foreach(SpriteRenderer item in spritesToColorDynamically) {
				item.color = dynamicColor;
			}
		}
	}
}
