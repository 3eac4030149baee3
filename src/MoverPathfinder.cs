using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

/// <summary>
/// Manages movement of the spawnable using pathfinding (A*).
/// </summary>
public class MoverPathfinder : Mover {
	//key vars
	[Header("Pathfinding")]
	public bool autoConfirmFuturePathToCurrent = true;
	public bool calculateNewPathAtEveryWaypoint = false;		//use to calculate new path every node
	public bool checkPathsForNaNs = false;
	public float radiusForNewDestinations = 100f;
	public float nextWaypointDistance = 3f;

	public Path myCurrentPath;
	public Path myFuturePath;
	List<Vector3> myCurrentCustomVectorPath;
	List<Vector3> myFutureCustomVectorPath;

	List<Vector3> myFutureVectorPath;
	List<Vector3> myCurrentVectorPath;

	public BasicEffect FXForNodeSelection;
	public LineRenderer myPathLinesFuture;
	public LineRenderer myPathLinesCurrent;

	//misc vars
	int currentWaypoint;
	Vector3 bridgePosition = Vector3.zero;
	bool drawFuturePathLines = false;
	bool isCalculatingFuturePath = false;
	bool isFuturePathFullyConfirmed = false;
	bool isInitialPath = true;
	Seeker seeker;


	//********************************* RUNTIME METHODS ***********************
	protected override void FixedUpdate() {
		CheckIfEndOfPathReached();

		if (IsReadyToMove()) {
			CalculateHeading();
		}

		UpdateCurrentPathLines();
		UpdateFuturePathLines();
	}


	/// <summary>
	/// A new automatic path is only wanted once the previous future path is confirmed and no
	/// current path remains.
	/// </summary>
	public bool IsReadyForNewAutoPath() {
		return !IsCalculatingFuturePath() && 
			   isFuturePathFullyConfirmed && 
			   !stopCommandIssued &&
			   !HasCurrentVectorPath();
	}


	/// <summary>
	/// Cleared first so IsReadyForNewAutoPath stays false while this request is pending.
	/// </summary>
	public void OnCalculateNewFuturePath() {
		isFuturePathFullyConfirmed = false;

		startPosition = thisTransform.position;

		//pick a new target first
		if (null != targetObject) {
			//chase/flee target
			if (moveAwayFromTargetObject) {
				// Aims distanceAwayFromTargetToAimFor units directly away, e.g. target at (0,0,0),
				// mover at (3,0,0), distance 10 gives (13,0,0).
				Vector3 awayFromTargetDirection = -(targetObject.transform.position - thisTransform.position).normalized * distanceAwayFromTargetToAimFor;
				targetPosition = thisTransform.position + awayFromTargetDirection;
			} else {
				targetPosition = targetObject.transform.position;
			}

		} else if ( null != Roads.instance ) {
			//random nodes
			targetPosition = Roads.instance.GetRandomNodePosition();

		} else {
			//choose random point, otherwise just default to initial position
			Vector3 randomPosUnitCircle = new Vector3(   UnityEngine.Random.Range(-1f, 1f), 
														 UnityEngine.Random.Range(-1f, 1f),
														 0f);
			// Each axis is in [-1,1], so the point lies in a square, not a circle; radius 100
			// gives up to 100 units per axis.
			randomPosUnitCircle *= radiusForNewDestinations;
			targetPosition = thisTransform.position + randomPosUnitCircle;
		}

		//then create new path
		if( null != seeker ) {
			isCalculatingFuturePath = true;
			// The result arrives later through the callback; other state may have changed before
			// it runs.
			seeker.StartPath(startPosition, targetPosition, OnFuturePathCreateComplete);
		} else {
			Debug.LogError("Seeker component not attached.");
		}
	}


	public void OnFuturePathCreateComplete(Path p) {
		// A stop issued while the seeker was working discards the result; isCalculatingFuturePath
		// is not cleared on this route.
		if (stopCommandIssued) {
			ClearAllPathReferences();
			return;
		}
		
		isCalculatingFuturePath = false;

		drawFuturePathLines = true;	//draw line from current position to first target

		//error check
		if (!p.error) {
			//if new path is the same as the current path we can skip confirming it
			if (ArePathsIdentical(p, myFuturePath)) {
				// An identical result still counts as confirmed, so auto paths are not requested
				// in a tight loop.
				isFuturePathFullyConfirmed = true;
			} else {
				myFuturePath = p;

				//fast-track the futurePath right away if this is the first time on the path
				//or always fast-track if autoconfirm is on. Otherwise wait for player selection
				//to call OnConfirmFuturePath()
				if (isInitialPath || autoConfirmFuturePathToCurrent) {
					OnConfirmFuturePathAsCurrent();
					isInitialPath = false;
				}
			}
		} else {
			// Nothing to confirm, so a new automatic path may be asked for.
			isFuturePathFullyConfirmed = true;
			Debug.LogWarning("Path error: " + p.error.ToString());
		}
	}

	
	public void OnConfirmFuturePathAsCurrent() {
		if (null == myFuturePath) {
			return;
		}

		//postpone confirm while seeker is calculating
		if (!seeker.IsDone()) {
			// Polls every 0.05 s until the seeker finishes, then swaps in the future path.
			Invoke("OnConfirmFuturePathAsCurrent", 0.05f);
			
		} else {
			SetFuturePathAsCurrent();
		}
	}

	void SetFuturePathAsCurrent() {
		if (stopCommandIssued) {
			ClearAllPathReferences();
			return;
		}

		isFuturePathFullyConfirmed = true;
		drawFuturePathLines = false;
		ClearCustomPaths();

		//early error check
		if (ArePathsIdentical(myCurrentPath, myFuturePath)) {
			myFuturePath = null;
			isReadyToMove = true;	//upon tapping a new target, do not stop if the last target was identical
			return;
		}

		//cache the future path as current path
		if (checkPathsForNaNs) {
			RemoveNaNsInVectorPath(myFuturePath);	//read comment for method to see why I put here
		}

		//first check the path to see if we even need the first waypoint
		CheckForUnnecessaryFirstWaypoint(myFuturePath.vectorPath);

		myCurrentPath = myFuturePath;
		myCurrentVectorPath = myCurrentPath.vectorPath;
		currentWaypoint = 0;

		//clear the temp path
		myFuturePath = null;

		//start moving with new path
		isReadyToMove = true;

		PlayVisualFXFuturePathConfirmedAsCurrent();
	}

	void ClearPathfindingPaths() {
		myFuturePath = null;
		myCurrentPath = null;
	}


	


	public void OnNewCustomPath(Vector3 startingPoint) {
		drawFuturePathLines = true;

		myFutureCustomVectorPath = new List<Vector3>();

		OnAddToCustomPath(startingPoint);
	}



	public void OnAddToCustomPath(Vector3 newWayPoint) {
		if( null == myFutureCustomVectorPath ) {
			myFutureCustomVectorPath = new List<Vector3>();
		}

		//don't add if it's the same as the last point
		if( myFutureCustomVectorPath.Count > 0 ) {
			int lastIndex = myFutureCustomVectorPath.Count - 1;
			// Exact equality only; nearly equal points are still added.
			if( myFutureCustomVectorPath[lastIndex].Equals(newWayPoint) ) {
				return;
			}		
		}
		
		myFutureCustomVectorPath.Add(newWayPoint);
	}



	/// <summary>
	/// The drawn path is not used directly; a bridge path from the mover to its first point is
	/// built first.
	/// </summary>
	public void OnConfirmFutureCustomPathAsCurrent() {
		if (null == myFutureCustomVectorPath) {
			return;
		}

		//first stop drawing the temp path
		drawFuturePathLines = false;
	
		//clicking on vector segment of current path
		CalculateNewBridgePath(myFutureCustomVectorPath[0]);

		//update the visualization
		PlayVisualFXFuturePathConfirmedAsCurrent();
	}


	void CalculateNewBridgePath(Vector3 startOfCustomWaypoints) {
		bridgePosition = startOfCustomWaypoints;
		startPosition = thisTransform.position;
	
		//then callback while creating a new path
		if( null != seeker ) {
			isCalculatingFuturePath = true;
			seeker.StartPath(startPosition, bridgePosition, OnBridgePathCreateComplete);
		} else {
			Debug.LogError("Seeker component not attached.");
		}
	}




	void OnBridgePathCreateComplete(Path p) {
		isCalculatingFuturePath = false;

		//error check
		if (!p.error) {

			// Keeps the drawn points so the new list can start with the bridge points and then the
			// drawn ones.
			List<Vector3> tempFutureCustomVectorPath = myFutureCustomVectorPath;
			
			//KEY LINE
			myFutureCustomVectorPath = new List<Vector3>();
			
			//add the waypoints to the end of the path we generated
			if( null != p && null != p.vectorPath ) {
				foreach( Vector3 tempVector in p.vectorPath ) {
					// OnAddToCustomPath drops a point equal to the last one, so the bridge end and
					// the first drawn point merge into one.
					OnAddToCustomPath(tempVector);
				}
			}

			if( null != tempFutureCustomVectorPath ) {
				foreach( Vector3 customVector in tempFutureCustomVectorPath ) {
					OnAddToCustomPath(customVector);
				}
			}

			CheckForUnnecessaryFirstWaypoint(myFutureCustomVectorPath);

			//cache the future path as current path
			myCurrentCustomVectorPath = myFutureCustomVectorPath;
			// The custom list becomes the one the heading follows; myCurrentPath is left as it
			// was.
			myCurrentVectorPath = myCurrentCustomVectorPath;
			currentWaypoint = 0;

			//clear the temp custom path
			myFutureCustomVectorPath = null;

			//start moving with new path
			isReadyToMove = true;

		} else {
			
			Debug.LogWarning("Bridge Path error: " + p.error.ToString());
		}
	}

	void ClearCustomPaths() {
		myFutureCustomVectorPath = null;
		myCurrentCustomVectorPath = null;
	}
	//********************************* END NEW CUSTOM PATH METHODS ***********************



	public void OnEndOfPathReached() {
		ClearCurrentPathReferences();
		isReadyToMove = false;
		if (null != myPathLinesCurrent) {
			// SetVertexCount(0) hides the current line right away, before the next line update.
			myPathLinesCurrent.SetVertexCount(0);
		}

		ResetAcceleration();
	}



	//********************************* UTILITY METHODS ***********************
	public bool IsCalculatingFuturePath() {
		return isCalculatingFuturePath;
	}

	public bool HasCurrentVectorPath() {
		return (null != myCurrentVectorPath);
	}

	public override void StopMoving() {
		base.StopMoving();
		
		OnEndOfPathReached();
		// Clears both current and future paths, so a late seeker callback finds nothing to
		// promote.
		ClearAllPathReferences();

		isFuturePathFullyConfirmed = false;
		// Restoring the initial flag lets the first path after a stop auto-confirm again.
		isInitialPath = true;
	}


	

	#region visual path drawing

	public void UpdateFuturePathLines() {
		//only if it's not null and drawing is active
		if (null != myPathLinesFuture) {
			if (!drawFuturePathLines) {
				myPathLinesFuture.SetVertexCount(0);
			} else {

				Vector3 tempVector = Vector3.zero;

				if( null != myFutureCustomVectorPath ) {
					// A drawn custom path takes priority over a computed one when both exist.
					myFutureVectorPath = myFutureCustomVectorPath;

				} else if( null != myFuturePath ) {
					myFutureVectorPath = myFuturePath.vectorPath;
				} else {
					myFutureVectorPath = null;
				}
				
				//don't update if path doesn't exist
				if( null == myFutureVectorPath ) {
					myPathLinesFuture.SetVertexCount(0);
					return;
				}

				// One extra vertex for the mover's own position at index 0, e.g. 4 waypoints gives
				// 5 vertices.
				myPathLinesFuture.SetVertexCount(myFutureVectorPath.Count + 1);
				

				//first point added is at the Transform's position
				myPathLinesFuture.SetPosition(0, thisTransform.position);

				//the rest are the normal path around objects
				for (int i = 0; i < myFutureVectorPath.Count; i++) {
					tempVector = myFutureVectorPath[i];
					// z is forced to -1 for drawing only; the path data keeps its own z.
					tempVector.z = -1;

					myPathLinesFuture.SetPosition(i + 1, tempVector);
				}
			}
		}
	}

	public void UpdateCurrentPathLines() {
		if (null != myPathLinesCurrent) {
			Vector3 tempVector = Vector3.zero;

			//don't update if path doesn't exist
			if (null == myCurrentVectorPath) {
				myPathLinesCurrent.SetVertexCount(0);
				return;
			} 

			//not always showing everything every frame
			//only render on screen waypoints starting with the first one not yet reached
			int pathSegments = myCurrentVectorPath.Count - currentWaypoint;
			myPathLinesCurrent.SetVertexCount(pathSegments + 1);

			//first one added is at the Transform's position
			myPathLinesCurrent.SetPosition(0, thisTransform.position);

			//the rest are the normal path around objects
			int j = 1;
			for (int i = currentWaypoint; i < myCurrentVectorPath.Count; i++) {
				tempVector = myCurrentVectorPath[i];
				tempVector.z = -1;

				myPathLinesCurrent.SetPosition(j, tempVector);
				j++;
			}
		}
	}
	#endregion


	void PlayNodeSelectFX() {
		if (null != FXForNodeSelection && null != myFutureVectorPath) {
			// Marks the last point of the future path, which is the destination.
			BasicEffect.PlayEffect(gameObject, FXForNodeSelection, myFutureVectorPath[myFutureVectorPath.Count - 1], true);
		}
	}


	public void PlayVisualFXFuturePathConfirmedAsCurrent() {
		PlayNodeSelectFX();

		if (null != myPathLinesFuture) {
			myPathLinesFuture.SetVertexCount(0);
		}
	}


	public override float DetermineXDirection() {
		if (forceFaceTargetObject && null != targetObject) {
			if (targetObject.transform.position.x > transform.position.x) {
				return 1f;
			} else {
				return -1f;
			}
		} else {
			return headingToMoveTo.x;
		}
	}


	/// <summary>
	/// only called automatically when using object pooling
	/// </summary>
	protected override void InitComponentAndVariableReferences() {
		base.InitComponentAndVariableReferences();

		seeker = GetComponent<Seeker>();
		

		if (null != myPathLinesFuture) {
			myPathLinesFuture.SetVertexCount(0);
		}

		if (null != myPathLinesCurrent) {
			myPathLinesCurrent.SetVertexCount(0);
		}
	}


	
	
	//waypoints close to the edge of a concave polygon can end up with NaN values,
	//so modify the path to get rid of NaNs.
	void RemoveNaNsInVectorPath(Path pathToCheck) {
		if (null == pathToCheck || null == pathToCheck.vectorPath) {
			return;
		}

		// The list is copied first because it is cleared and refilled in place; removing items
		// while iterating over it would throw.
		Vector3[] pathArrayCopy = pathToCheck.vectorPath.ToArray();
		pathToCheck.vectorPath.Clear();
		foreach (Vector3 tempVector in pathArrayCopy) {
			if (float.IsNaN(tempVector.x) || float.IsNaN(tempVector.y) || float.IsNaN(tempVector.z)) {
				//dump it
			} else {
				pathToCheck.vectorPath.Add(tempVector);
			}
		}
	}


	//https://answers.unity.com/questions/694073/solved-get-point-position-which-is-between-this-an.html
	//this will change the path by removing the first waypoint if
	//the spawnable's position is between points[0] and points[1]

	//goal: always ensure that the movement heading is towards the first node in the path array
	void CheckForUnnecessaryFirstWaypoint(List<Vector3> vectorPathToCheck) {
		//don't bother if we don't have two points to check
		if (null == vectorPathToCheck || vectorPathToCheck.Count < 2) {
			return;
		}

		//case where we might not even need the first node if it's between the spawnable and the second node
		//we can skip the first node then
		if (Utilities.IsPointBetweenAB(thisTransform.position, vectorPathToCheck[0], vectorPathToCheck[1], true, true, false, true)) {
			vectorPathToCheck.RemoveAt(0);
		}
	}

	void ClearAllPathReferences() {
		ClearCurrentPathReferences();
		ClearFuturePathReferences();
	}

	void ClearFuturePathReferences() {
		myFuturePath = null;
		myFutureCustomVectorPath = null;
		myFutureVectorPath = null;
	}


	void ClearCurrentPathReferences() {
		myCurrentPath = null;
		myCurrentCustomVectorPath = null;
		myCurrentVectorPath = null;
	}

	protected override void CalculateHeading() {
		if (null == myCurrentVectorPath || currentWaypoint >= myCurrentVectorPath.Count) {
			return;
		}

		//Check if we are close enough to the next waypoint
		//If we are, proceed to follow the next waypoint
		if (Vector3.Distance(thisTransform.position, myCurrentVectorPath[currentWaypoint]) < nextWaypointDistance) {
			Messenger.Broadcast(gameObject, MsgKeys.WaypointReached);
			currentWaypoint++;

			if (calculateNewPathAtEveryWaypoint) {
				// The replan runs while the current path continues; the result only takes over
				// once it is confirmed.
				OnCalculateNewFuturePath();
			}

			//out of bounds check
			if (currentWaypoint >= myCurrentVectorPath.Count) {
				return;
			}
		}

		headingToMoveTo = (myCurrentVectorPath[currentWaypoint] - thisTransform.position).normalized;

		FlipObjectsIfNeeded();
	}


	void CheckIfEndOfPathReached() {
		if (null == myCurrentVectorPath) {
			return;
		}

		//since we reset to zero when we get a new path, this means we are at the end of it
		//also zero when no path is found, which happens when we are targeting a non-reachable node (due to being outside the road segments)
		if (currentWaypoint >= myCurrentVectorPath.Count) {
			OnEndOfPathReached();
		}
	}


	//types Path are a Pathfinding namespace object that is super complex
	static bool ArePathsIdentical(Path aPath, Path bPath) {
		//if both are null they are equal
		if (null == aPath && null == bPath) {
			return true;
		}

		//if either is (but not both) null they are not equal
		if (null == aPath || null == bPath) {
			return false;
		}

		//if their path nodes count is different they are not identical
		if( aPath.path.Count != bPath.path.Count ) {
			return false;
		}

		//if we've made it this far it means both are not null, so loop through and compare each node
		for( int i = 0; i < aPath.path.Count; i++ ) {

			GraphNode nodeA = aPath.path[i];
			GraphNode nodeB = bPath.path[i];

			//compare the position of the node to determine if they are identical
			if( nodeA.position != nodeB.position ) {
				return false;
			}
		}

		return true;
	}
}
