/*
 * Shows a row of arrow sprites up to an intensity index and fades their color toward the activated
 * or deactivated color on a timer that advances only while the game is unpaused. A fade ending at
 * zero alpha hides the sprites.
 */
using UnityEngine;

public class DirectionArrow : MonoBehaviour {
	
	public SpriteRenderer[] spriteRenderers;
	public Color colorActivated;
	public Color colorDeactivated;
	public float timeToLerpColors = 0.2f;
	private Color colorStartFade;
	private Color colorEndFade;
	private Timer lerpColorTimer;
	
	void Update () {
		if(! GameManager.instance.IsGamePaused()) {
			UpdateColors();
		}
	}
	
	/// <summary>
	/// Deactivating leaves visibility unchanged and only fades, starting from the first sprite's
	/// current color. With timeToLerpColors at zero or less, no new fade timer is started.
	/// </summary>
	public void Activate(bool activate, int intensityLevel) {
		if(activate) {
			for(int i = 0; i < spriteRenderers.Length; i++) {
				spriteRenderers[i].gameObject.SetActive(i <= intensityLevel);
			}
		}
		
		colorStartFade = spriteRenderers[0].color;
		colorEndFade = activate ? colorActivated : colorDeactivated;
		if(timeToLerpColors > 0) {
			lerpColorTimer = new Timer(timeToLerpColors, false);
		}
	}
	
	public void SetIntensityLevel(int intensityLevel) {
		for(int i = 0; i < spriteRenderers.Length; i++) {
			spriteRenderers[i].gameObject.SetActive(i <= intensityLevel);
		}	
	}
	
	void UpdateColors() {
		if(lerpColorTimer != null) {
			lerpColorTimer.Update(Time.deltaTime);

			float percent = lerpColorTimer.GetElapsedAsPercent();
			Color lerpColor = Color.Lerp(colorStartFade, colorEndFade, percent);
			for(int i = 0; i < spriteRenderers.Length; i++) {
				if(spriteRenderers[i].gameObject.activeInHierarchy) {
					// The timer is cleared here, but the loop still runs to the end, so every
					// active sprite still gets the end color.
					if(percent >= 1) {
						lerpColorTimer = null;
						spriteRenderers[i].color = colorEndFade;
						if(colorEndFade.a == 0) {
							spriteRenderers[i].gameObject.SetActive(false);
						}
					}
					else {
						spriteRenderers[i].color = lerpColor;						
					}
				}
			}
		}
	}	
}
