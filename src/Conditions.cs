/*
 * Reports whether the optional destruction-score and game-time minimums are met; a requirement
 * that is turned off always passes, and either check failing returns false.
 */
using UnityEngine;

public class Conditions : MonoBehaviour {
	public bool requireDestructionMinimum;
	public float destructionMinimum;
	public bool requireGameTimeMinimum;
	public float gameTimeMinimum;
	
	public bool AreConditionsMet() {
		if(requireDestructionMinimum && DataManager.instance.getScoreDestruction() < destructionMinimum) {
			return false;
		}
		else if(requireGameTimeMinimum && GameManager.instance.gameClock.GetElapsed() < gameTimeMinimum) {
			return false;
		}
		else {
			return true;
		}
	}
}
