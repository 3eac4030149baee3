/*
 * Returns a random preset color, or black when the array is null or empty.
 */
using UnityEngine;

public class ColorPresets : MonoBehaviour {
	public Color[] colors;
	
	public Color getRandomColor() {
		if(null == colors || colors.Length == 0) {
			return Color.black;
		}
		else {
			return colors[UnityEngine.Random.Range(0, colors.Length)];
		}
	}
}
