// Stand-in for the A* pathfinding plug-in: a point graph of nodes and links, nearest-node lookup and an
// A* search (Euclidean cost and heuristic) that a Seeker runs and answers at once through its callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
	// Integer position in thousandths of a unit, as the plug-in stores node positions.
	public struct Int3 {
		public int x, y, z;
		public Int3(Vector3 v) { x = (int)Math.Round(v.x * 1000); y = (int)Math.Round(v.y * 1000); z = (int)Math.Round(v.z * 1000); }
		public static explicit operator Vector3(Int3 i) { return new Vector3(i.x * 0.001f, i.y * 0.001f, i.z * 0.001f); }
		public static bool operator ==(Int3 a, Int3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Int3 a, Int3 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Int3 i && this == i; }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
	}

	public class GraphNode {
		public Int3 position;
		internal readonly List<GraphNode> connections = new List<GraphNode>();
		public GraphNode[] GetConnectionsAsArray() { return connections.ToArray(); }
	}

	public struct NNInfo {
		public GraphNode node;
	}

	public abstract class NavGraph {
		internal readonly List<GraphNode> nodes = new List<GraphNode>();

		// Calls back for each node until the callback returns false.
		public void GetNodes(Func<GraphNode, bool> callback) {
			foreach (GraphNode n in nodes.ToArray()) if (!callback(n)) return;
		}

		public NNInfo GetNearest(Vector3 position) {
			NNInfo info = new NNInfo();
			float best = float.MaxValue;
			foreach (GraphNode n in nodes) {
				float d = ((Vector3)n.position - position).sqrMagnitude;
				if (d < best) { best = d; info.node = n; }
			}
			return info;
		}
	}

	public class PointGraph : NavGraph {
		public GraphNode AddNode(Vector3 position) {
			GraphNode n = new GraphNode { position = new Int3(position) };
			nodes.Add(n);
			return n;
		}

		public void Connect(GraphNode a, GraphNode b) {
			if (!a.connections.Contains(b)) a.connections.Add(b);
			if (!b.connections.Contains(a)) b.connections.Add(a);
		}
	}

	public class Path {
		public bool error;
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();
	}

	public delegate void OnPathDelegate(Path p);

	public class Seeker : MonoBehaviour {
		bool searching;

		/// <summary>
		/// searching is true only inside StartPath, so IsDone is true whenever other code can ask;
		/// in the plug-in a started path is computed on later frames and IsDone stays false until
		/// that path is returned.
		/// </summary>
		public bool IsDone() { return !searching; }

		// The search runs at once and the callback is called before StartPath returns.
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback) {
			searching = true;
			Path p = new Path();
			GraphNode from = Nearest(start), to = Nearest(end);
			List<GraphNode> found = (null == from || null == to) ? null : Search(from, to);
			p.error = null == found;
			if (null != found) {
				p.path = found;
				foreach (GraphNode n in found) p.vectorPath.Add((Vector3)n.position);
			}
			searching = false;
			if (null != callback) callback(p);
			return p;
		}

		static GraphNode Nearest(Vector3 pos) {
			GraphNode best = null;
			if (null == AstarPath.active || null == AstarPath.active.graphs) return null;
			foreach (NavGraph g in AstarPath.active.graphs) {
				GraphNode n = null == g ? null : g.GetNearest(pos).node;
				if (null != n && (null == best || ((Vector3)n.position - pos).sqrMagnitude < ((Vector3)best.position - pos).sqrMagnitude)) best = n;
			}
			return best;
		}

		static List<GraphNode> Search(GraphNode from, GraphNode to) {
			Vector3 goal = (Vector3)to.position;
			var open = new PriorityQueue<GraphNode, float>();
			var cost = new Dictionary<GraphNode, float> { [from] = 0f };
			var came = new Dictionary<GraphNode, GraphNode>();
			var closed = new HashSet<GraphNode>();
			open.Enqueue(from, Vector3.Distance((Vector3)from.position, goal));
			while (open.Count > 0) {
				GraphNode n = open.Dequeue();
				if (n == to) {
					var result = new List<GraphNode> { n };
					while (came.TryGetValue(n, out n)) result.Insert(0, n);
					return result;
				}
				if (!closed.Add(n)) continue;
				foreach (GraphNode c in n.connections) {
					float g = cost[n] + Vector3.Distance((Vector3)n.position, (Vector3)c.position);
					if (closed.Contains(c) || (cost.TryGetValue(c, out float old) && old <= g)) continue;
					cost[c] = g;
					came[c] = n;
					open.Enqueue(c, g + Vector3.Distance((Vector3)c.position, goal));
				}
			}
			return null;
		}
	}
}

public class AstarPath : MonoBehaviour {
	public static AstarPath active;
	public Pathfinding.NavGraph[] graphs;

	void Awake() { active = this; }
	void OnDestroy() { if (ReferenceEquals(active, this)) active = null; }
}
