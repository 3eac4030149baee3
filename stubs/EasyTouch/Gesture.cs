// Stand-in for the touch gesture plug-in: a gesture at a screen position, mapped into the world through
// the main camera.
using UnityEngine;

namespace HedgehogTeam.EasyTouch {
	public class Gesture {
		public Vector2 position;

		public Vector3 GetTouchToWorldPoint(float z) {
			return Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
		}
	}
}
