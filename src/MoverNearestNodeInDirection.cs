/*
 * Each physics step, while no stop command is pending, this mover picks a road graph node from
 * Roads that lies in a preferred direction and moves toward it. OnSetPreferredDirection sets that
 * direction from the last touch position and clears the stop flag. CalculateHeading then finds the
 * node, sets the heading and marks the mover ready, and DoMovement moves it.
 */
using UnityEngine;
using Pathfinding;

public class MoverNearestNodeInDirection : Mover {
	public float minDistanceToChangeNodes = 6f;

	Vector3 preferredDirection = Vector3.right;
	/// <summary>
	/// Passed by ref to the node lookup as the node the mover is leaving, so the lookup may replace
	/// it.
	/// </summary>
	GraphNode cachedStartNode;			//what node came before this one
	GraphNode cachedTargetNode;



	//********************************* RUNTIME METHODS ***********************

	protected override void FixedUpdate() {
		if (!stopCommandIssued) {
			CalculateHeading();

			DoMovement();
		}
	}

	public void OnSetPreferredDirection() {
		stopCommandIssued = false;
		preferredDirection = Roads.instance.GetDirectionToLastTouchWorldPosition(thisTransform.position, true);
	}


	public Vector3 GetPreferredDirection() {
		return preferredDirection;
	}


	/// <summary>
	/// While the player is dragging, facing follows the chosen direction rather than the current
	/// heading.
	/// </summary>
	public override float DetermineXDirection() {
		if (Roads.instance.IsDragging()) {
			return preferredDirection.x;
		} else {
			return headingToMoveTo.x;
		}
	}


	protected override void CalculateHeading() {
		startPosition = thisTransform.position;

		// Within minDistanceToChangeNodes of the current target node (for example 5 units away
		// with the default of 6), that node becomes the start node, so the next lookup searches
		// from it.
		if (null != cachedTargetNode) {
			Vector3 offsetToCachedTargetNode = (Vector3)cachedTargetNode.position - startPosition;
			if (offsetToCachedTargetNode.magnitude < minDistanceToChangeNodes) {
				cachedStartNode = cachedTargetNode;
			}
		}

		cachedTargetNode = Roads.instance.GetNearestNodeInPreferredDirection(startPosition, preferredDirection, ref cachedStartNode);

		// If no node is found, the start node is dropped and StopMoving is called; movement
		// resumes through OnSetPreferredDirection, which clears stopCommandIssued.
		if (null == cachedTargetNode) {
			Debug.LogWarning("No nearest node found in direction of " + preferredDirection.ToString());
			cachedStartNode = null;
			StopMoving();
		} else {
			targetPosition = (Vector3)cachedTargetNode.position;

			Utilities.DebugDrawX(targetPosition, Color.yellow, 4f, .001f);

			headingToMoveTo = (targetPosition - startPosition).normalized;

			FlipObjectsIfNeeded();

			isReadyToMove = true;

			Debug.DrawLine(thisTransform.position, thisTransform.position + (headingToMoveTo * 10f), Color.red);
		}
	}
}
