/*
 * Plays every assigned effect whose object name matches the given name, skipping null entries.
 */
using UnityEngine;
using SmoothMoves;

public class FXFSMRelay : MonoBehaviour {
	public BoneAnimation myAnimation;
	public BasicEffect[] FXs;
	
	public void OnPlayEffect(string Name) {
		foreach (BasicEffect fx in FXs) {
			if (null != fx && fx.name == Name) {
				BasicEffect.PlayEffect(gameObject, fx);
			}
		}
	}
}
