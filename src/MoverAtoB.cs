using UnityEngine;

/// <summary>
/// moves the spawnable to a specified endpoint 
/// </summary>
public class MoverAtoB : Mover {

	//key vars
	[Header("A to B Moving")]
	public float waypointTolerance = 3f;
	/// <summary>
	/// Fixed world position; it is not moved along with the mover, so the offset below goes stale
	/// once the mover starts moving.
	/// </summary>
	public Vector3 wayPoint;
	public bool useMovementSwaggle = false;
	public float recalcSwaggleInterval = 1f;		//how often to recalculate swaggle movement
	public Vector3 movementSwaggleMin = Vector3.zero;
	public Vector3 movementSwaggleMax = Vector3.zero;
	public Vector3 movementSwaggleTowardsTarget = Vector3.zero;	//only when target object is targetting
	Vector3 movementSwaggleCurrent;
	/// <summary>
	/// Without swaggle the heading is derived from this offset, not from the current distance to
	/// wayPoint, so direction is fixed when the target is set.
	/// </summary>
	Vector3 waypointOffsetFromCurrent;
	bool waypointReached = false;

	//misc vars
	Timer timerRecalcSwaggle;


	//********************************* RUNTIME METHODS ***********************
	protected override void FixedUpdate() {
		// The arrival check runs before the heading step so a mover already inside tolerance stops
		// this tick instead of taking one more step.
		CheckIfEndOfPathReached();

		if (IsReadyToMove()) {
			CalculateHeading();
		}
	}

	/// <summary>
	/// Only clears readiness and acceleration; wayPoint stays, and the arrival check fires again
	/// only after the mover has left tolerance or a new target is set.
	/// </summary>
	public void OnEndOfPathReached() {
		isReadyToMove = false;

		ResetAcceleration();
	}

	public override void StopMoving() {
		base.StopMoving();

		OnEndOfPathReached();
	}

	public void SetTargetOffset(Vector3 offsetFromCurrentPosition) {
		waypointOffsetFromCurrent = offsetFromCurrentPosition;
		// The offset is taken from the position at call time, e.g. position (10,0,0) plus offset
		// (5,0,0) gives wayPoint (15,0,0).
		wayPoint = thisTransform.position + waypointOffsetFromCurrent;
		waypointReached = false;
	}

	public void SetTargetAbsolute(Vector3 targetPosition) {
		wayPoint = targetPosition;

		waypointOffsetFromCurrent = wayPoint - thisTransform.position;
		waypointReached = false;
	}


	/// <summary>
	/// only called automatically when using object pooling
	/// </summary>
	protected override void InitComponentAndVariableReferences() {
		base.InitComponentAndVariableReferences();

		// The second argument is false here; the interval is read once at init, so changing
		// recalcSwaggleInterval afterwards has no effect on this timer.
		timerRecalcSwaggle = new Timer(recalcSwaggleInterval, false);
	}


	/// <summary>
	/// calculate the facing direction, movement swaggle, and flip objects
	/// </summary>
	protected override void CalculateHeading() {

		if (useMovementSwaggle) {
			// The timer only exists after InitComponentAndVariableReferences, so swaggle keeps its
			// last value until then.
			if (timerRecalcSwaggle != null) {
				timerRecalcSwaggle.Update(Time.deltaTime);
				if (timerRecalcSwaggle.GetIsElapsed()) {
					CalculateSwaggle();
					timerRecalcSwaggle.Reset();
				}
			}

			// The swaggle is added to a unit vector toward wayPoint from where the mover is now, so
			// it steers back after drifting; the sum is not normalized, so large swaggle values
			// dominate the direction.
			headingToMoveTo = movementSwaggleCurrent + (wayPoint - thisTransform.position).normalized;
		} else {
			headingToMoveTo = waypointOffsetFromCurrent.normalized;
		}

		FlipObjectsIfNeeded();
	}


	void CalculateSwaggle() {
		//calculate basic random swaggle
		if (null == targetObject) {
			movementSwaggleCurrent.x = UnityEngine.Random.Range(movementSwaggleMin.x, movementSwaggleMax.x);
			movementSwaggleCurrent.y = UnityEngine.Random.Range(movementSwaggleMin.y, movementSwaggleMax.y);
			movementSwaggleCurrent.z = UnityEngine.Random.Range(movementSwaggleMin.z, movementSwaggleMax.z);

		} else {
			//determine what direction to target
			Vector3 directionToTarget = ((targetObject.transform.position + targetObjectOffset ) - thisTransform.position).normalized;

			movementSwaggleCurrent.x = UnityEngine.Random.Range(movementSwaggleMin.x, movementSwaggleMax.x);
			movementSwaggleCurrent.y = UnityEngine.Random.Range(movementSwaggleMin.y, movementSwaggleMax.y);
			movementSwaggleCurrent.z = UnityEngine.Random.Range(movementSwaggleMin.z, movementSwaggleMax.z);

			// Scale multiplies per axis, e.g. towards (2,0,0) and direction (0.6,0.8,0) adds
			// (1.2,0,0).
			movementSwaggleCurrent += Vector3.Scale(movementSwaggleTowardsTarget, directionToTarget);
		}
	}


	/// <summary>
	/// deactivate if waypoint/target reached
	/// </summary>
	void CheckIfEndOfPathReached() {
		bool wasReached = waypointReached;
		//distance is square root so do once at top
		waypointReached = (Vector3.Distance(thisTransform.position, wayPoint) < waypointTolerance);
		// Broadcast comes before OnEndOfPathReached, so listeners still see the mover as ready to
		// move.
		if (waypointReached && !wasReached) {
			Messenger.Broadcast(gameObject, MsgKeys.WaypointReached);
			OnEndOfPathReached();
		}
	}

}
