/*
 * Turns touch gestures into a world-space target for the horse and answers node queries on the
 * first A* graph of nodeGraph. Each gesture handler first checks that the game is active, unpaused
 * and under player control, and some also skip touches the GUI has taken. Touches move
 * targetTransform to the touch point. In swipe mode, drag start, move and end are passed to
 * GameManager as the steps of setting the horse's preferred direction. Start caches every graph
 * node for random picks, and GetNearestNodeInPreferredDirection chooses the unblocked connection
 * best aligned with a direction.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using HedgehogTeam.EasyTouch;

public class Roads : MonoBehaviour {

	/// <summary>
	/// Points at the most recent Roads to run Awake.
	/// </summary>
	public static Roads instance;
	
	public float angleToleranceForColinearNodes = 2.0f;
	public float maxAngleToleranceForNodeSelectionInPreferredDirection = 90.0f;
	public float radiusSphereCastingForNodeSelection = 2.0f;
	public float minDeltaToUpdateDrag = 4.0f;
	public bool isSwipeMode = false;
	public BasicEffect FX_Selected;
	public Transform targetTransform;
	
	public AstarPath nodeGraph;

	private bool isDragging = false;
	/// <summary>
	/// Every node of the first graph, filled once in Start; it stays null when nodeGraph is unset,
	/// and GetRandomNode then returns null.
	/// </summary>
	private System.Collections.Generic.List<GraphNode> allNodes;
	private Vector3 lastTouchWorldPosition = Vector3.zero;
	
	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		if (null != nodeGraph)
		{
			allNodes = new System.Collections.Generic.List<GraphNode>();
			nodeGraph.graphs[0].GetNodes(ProcessGraphNode);
		}
	}	
	
	//touch started
	public void OnTouchStart(Gesture gesture)
	{
		if (IsOKToHandleInput() && !IsInputHandledByGUI())
		{
			if (UpdateTouchPosition(gesture))
			{
				IsSwipeMode();
			}
		}
	}
	
	//touch ended
    public void OnTouchUp(Gesture gesture)
	{
		if (IsOKToHandleInput())
		{
			// In swipe mode the touch end leaves isDragging unchanged; for that mode OnDragEnd
			// notifies GameManager instead.
			if (IsSwipeMode())
			{
				return;
			}
			
			isDragging = false;
		}
	}
	
	//start dragging
	public void OnDragStart(Gesture gesture)
	{
		if (IsOKToHandleInput() && !IsInputHandledByGUI())
		{
			isDragging = true;
			
			// The drag starts even when the touch was too close to move the target.
			UpdateTouchPosition(gesture);
			
			if (IsSwipeMode())
			{
				GameManager.instance.OnStartSettingPreferredDirectionForHorse();
			}
		}
	}

	//while dragging
	public void OnDrag(Gesture gesture)
	{
		// UpdateTouchPosition runs before the swipe check, so the target follows the drag in both
		// modes, but GameManager hears only about moves of at least minDeltaToUpdateDrag.
		if (IsOKToHandleInput() && UpdateTouchPosition(gesture) && IsSwipeMode())
		{
			GameManager.instance.OnSetPreferredDirectionForHorse();
		}
	}
	
	// stop dragging
	public void OnDragEnd(Gesture gesture)
	{
		if (IsOKToHandleInput() && IsSwipeMode())
		{
			GameManager.instance.OnDoneSettingPreferredDirectionForHorse();
		}
	}
	
	//double tap
	public void OnDoubleTap(Gesture gesture)
	{
		if (IsOKToHandleInput() && !IsInputHandledByGUI())
		{
			GameManager.instance.GetTheHorse().OnDoubleTap(gesture);
		}
	}

	private bool IsOKToHandleInput()
	{
		return (null != GameManager.instance && GameManager.instance.IsGameActive() && !GameManager.instance.IsGamePaused() && GameManager.instance.IsPlayerInControl());
	}
	
	private bool IsInputHandledByGUI()
	{
		return GUIManager.instance.isInputHandledByGUI();
	}
	
	/// <summary>
	/// Projects the first touch to world space, flattens z to 0 and always records it, but moves
	/// targetTransform only when it is at least minDeltaToUpdateDrag away. With 4.0, a target at
	/// (0,0,0) ignores a touch at (3,0,0) and returns false, but follows one at (4,0,0).
	/// </summary>
	private bool UpdateTouchPosition(Gesture gesture)
	{
		if (null != gesture)
		{
			lastTouchWorldPosition = gesture.GetTouchToWorldPoint(0);
			lastTouchWorldPosition.z = 0;
			
			if (Vector3.Distance(targetTransform.position, lastTouchWorldPosition) >= minDeltaToUpdateDrag)
			{
				targetTransform.position = lastTouchWorldPosition;
				return true;
			}
		}

		return false;
	}

	public GraphNode GetRandomNode()
	{
		if (null != allNodes && allNodes.Count > 0)
		{
			return allNodes[Random.Range(0, allNodes.Count)];
		}
		
		return null;
	}

	public Vector3 GetRandomNodePosition()
	{
		GraphNode node = GetRandomNode();
		
		if (null != node)
		{
			return (Vector3) node.position;
		}
		
		return Vector3.zero;
	}
	/// <summary>
	/// Picks the start node's connection that best matches direction. cachedStartNode is looked up
	/// only when null, so callers can keep it across calls. Returns the start node when no neighbor
	/// qualifies, and null when no start node is found.
	/// </summary>
	public GraphNode GetNearestNodeInPreferredDirection(Vector3 startPosition, Vector3 direction, ref GraphNode cachedStartNode)
	{
		if (null == cachedStartNode)
		{
			cachedStartNode = GetNearestNode(startPosition);
		}
		
		var startNode = cachedStartNode;

		if (null != startNode)
		{
			GraphNode[] nodes = startNode.GetConnectionsAsArray();
			
			if (nodes != null)
			{
				Vector3 startNodeCenter = (Vector3) startNode.position;
				Vector3 nodeCenter = Vector3.zero;
				Vector3 delta = Vector3.zero;
				Vector3 deltaToNode = Vector3.zero;

				Utilities.DebugDrawX(startNodeCenter, Color.black, 4.0f);

				float smallestAngle = 360.0f;
				float smallestDistance = float.MaxValue;
				float testAngle = 0.0f;
				float testDistance = 0.0f;
				int bestNodeIndex = -1;

				for (int i = 0; i < nodes.Length; i++)
				{
					nodeCenter = (Vector3) nodes[i].position;
					deltaToNode = nodeCenter - startNodeCenter;
					delta = nodeCenter - startPosition;

					Debug.DrawLine(startPosition, (Vector3) nodes[i].position, Color.green);

					RaycastHit hitInfo;

					// Neighbors whose sweep from startPosition hits a horse navigation blocker,
					// triggers included, are skipped.
					if (Physics.SphereCast(startPosition, radiusSphereCastingForNodeSelection, delta.normalized, out hitInfo, delta.magnitude, GameManager.instance.layerHorseNavigationBlockers, QueryTriggerInteraction.Collide))
					{
						Debug.DrawLine(startNodeCenter, nodeCenter, Color.red);
					}
					else
					{
						testAngle = Vector3.Angle(direction, deltaToNode.normalized);
						testDistance = Vector3.Distance(startNodeCenter, (Vector3) nodes[i].position);
						
						// With tolerance 2: neighbor A at 30° and distance 5 replaces the initial
						// 360°. B at 31° and distance 3 passes 31<32 and wins by being closer,
						// making the best angle 31. C at 10° and distance 8 then wins because it
						// is more than 2° better. Angles at or above the max tolerance are never
						// chosen.
						if (testAngle < (smallestAngle + angleToleranceForColinearNodes) &&
							testAngle < maxAngleToleranceForNodeSelectionInPreferredDirection)
						{
							Debug.DrawLine(startNodeCenter, nodeCenter, Color.blue);

							if ((smallestAngle - testAngle) > angleToleranceForColinearNodes ||
								testDistance < smallestDistance)
							{
								smallestAngle = testAngle;
								smallestDistance = testDistance;
								bestNodeIndex = i;
							}
						}
					}
				}
				
				if (bestNodeIndex >= 0)
				{
					return nodes[bestNodeIndex];
				}
			}
			
			return startNode;
		}
		
		return null;	
	}
	
	/// <summary>
	/// Uses the graph's own nearest-node query; returns null when nodeGraph or its first graph is
	/// missing.
	/// </summary>
	public GraphNode GetNearestNode(Vector3 position)
	{
		//get the closest node
		if (null == nodeGraph || null == nodeGraph.graphs[0])
		{
			return null;
		}
		
		NNInfo info = nodeGraph.graphs[0].GetNearest(position);

		return info.node;
	}
	
	public bool IsDragging()
	{
		return isDragging;
	}

	public bool IsSwipeMode()
	{
		return isSwipeMode;
	}

	public Vector3 GetLastTouchWorldPosition()
	{
		return lastTouchWorldPosition;
	}
	
	public Vector3 GetDirectionToLastTouchWorldPosition(Vector3 fromPoint, bool ignoreZ = true)
	{
		Vector3 direction = (lastTouchWorldPosition - fromPoint); 

		if (ignoreZ)
		{
			direction.z = 0;
		}
		
		// The result is a unit vector, or zero when the touch point equals fromPoint.
		return direction.normalized;
	}
	
	/// <summary>
	/// Callback for GetNodes in Start; it returns true for every node, so the walk covers the whole
	/// graph.
	/// </summary>
	private bool ProcessGraphNode(Pathfinding.GraphNode node)
	{
		allNodes.Add(node);
		
		return true;
	}
}
