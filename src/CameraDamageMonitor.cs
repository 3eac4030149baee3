/*
 * Restarts a damage flash tween each time the player is damaged, first choosing its start color
 * from a warning level that rises with damage and drops only when OnResetDamageLevel sets it to
 * zero.
 */
using UnityEngine;
using SmoothMoves;
using UnityEngine.UI;

public class CameraDamageMonitor : MonoBehaviour
{
	public TweenClearColor tweenDamageNotification;
	public Color[] colorWarningLevels;
	public float[] damageWarningLevels;
	private int currentWarningLevel;
		
	void OnEnable() {
		Messenger<float>.AddListener(gameObject, MsgKeys.PlayerDamaged, OnPlayerDamaged);
	}
		
	void OnDisable() {
		Messenger<float >.RemoveListener(gameObject, MsgKeys.PlayerDamaged, OnPlayerDamaged);
	}
	
	public void OnResetDamageLevel() {
		currentWarningLevel = 0;
	}
	
	/// <summary>
	/// levelCounter is the first threshold index the damage fits under, or the last index if it
	/// exceeds all of them. A result at or below the current level still raises it by one, then it
	/// is clamped to the last color. For example, thresholds {5, 10}, level 0 and damage 7 give
	/// level 1.
	/// </summary>
	void OnPlayerDamaged(ref float damageAmount) {
		if(null != tweenDamageNotification) {
			if(null != colorWarningLevels) {
				int levelCounter = 0;
				if(null != damageWarningLevels) {					
					for(int i = 0; i < damageWarningLevels.Length; i++) {
						levelCounter = i;
						if(damageAmount <= damageWarningLevels[i]) {
							break;
						}
					}				
					if(currentWarningLevel < levelCounter) {
						currentWarningLevel = levelCounter;
					}
					else {
						currentWarningLevel++;
					}
				}
				else {
					currentWarningLevel++;
				}
				if(currentWarningLevel >= colorWarningLevels.Length) {
					currentWarningLevel = colorWarningLevels.Length - 1;
				}
				
				tweenDamageNotification.from = colorWarningLevels[currentWarningLevel];
			}
			tweenDamageNotification.ResetToBeginning();
			tweenDamageNotification.Play();
		}
	}
}
