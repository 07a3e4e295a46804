using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.CAT;

namespace EldeVia.AI {

	/// <summary>
	/// Keeps the waypoints by group and finds routes over them, and gives objects the pathing manager
	/// of the chosen type.
	/// </summary>
	[CATegory("Services")]
	public class PathingService : ServiceBehaviour, IPathingService {

		/// <summary>
		/// The pathing used by FindPath without a type, and the manager that AddManagerComponent adds
		/// (a WaypointPathingManager for Waypoint, a StraightLinePathingManager otherwise).
		/// </summary>
		public PathingType defaultPathingType = PathingType.StraightLine;

		private Dictionary<string, List<Waypoint>> waypoints = new Dictionary<string, List<Waypoint>>();
		private List<Graph> graphs = new List<Graph>();

		public void Initialize(Conductor conductor) {
		}

		public Deferred Stop() {
			waypoints.Clear();
			graphs.Clear();
			return Deferred.Succeed(true);
		}

		public void RegisterWaypoint(Waypoint waypoint) {
			List<Waypoint> group;
			if (!waypoints.TryGetValue(waypoint.group, out group)) {
				waypoints[waypoint.group] = group = new List<Waypoint>();
			}
			if (!group.Contains(waypoint)) {
				group.Add(waypoint);
			}
		}

		public void UnregisterWaypoint(Waypoint waypoint) {
			foreach (List<Waypoint> group in waypoints.Values) {
				group.Remove(waypoint);
			}
		}

		public void RegisterGridGraph(Graph graph) {
			if (!graphs.Contains(graph)) {
				graphs.Add(graph);
			}
		}

		public void UnregisterGridGraph(Graph graph) {
			graphs.Remove(graph);
		}

		/// <summary>
		/// Resolves with a Stack whose top is the origin, then the shortest chain of neighbouring
		/// waypoints from the one nearest the origin to the one nearest the terminus, then the terminus.
		/// The stack is empty when the group has no waypoints or no chain joins the two.
		/// </summary>
		public Deferred FindWaypointPath(Vector3 origin, Vector3 terminus, string groupOrGraph = "default") {
			Stack<Vector3> path = new Stack<Vector3>();
			List<Waypoint> group;
			if (!waypoints.TryGetValue(groupOrGraph ?? "", out group) || group.Count == 0) {
				return Deferred.Succeed(path);
			}
			Waypoint first = Nearest(group, origin);
			Waypoint last = Nearest(group, terminus);
			if (!Search(group, first, last)) {
				return Deferred.Succeed(path);
			}
			Push(path, terminus);
			for (Waypoint w = last; w != null; w = w.previous) {
				Push(path, w.transform.position);
			}
			Push(path, origin);
			return Deferred.Succeed(path);
		}

		/// <summary>
		/// A* over the neighbours registered in the group: g is the length walked, h the straight
		/// distance left; each waypoint's previous leads back to the start.
		/// </summary>
		private bool Search(List<Waypoint> group, Waypoint start, Waypoint goal) {
			Dictionary<Waypoint, NodeState> states = new Dictionary<Waypoint, NodeState>();
			foreach (Waypoint w in group) {
				states[w] = NodeState.Unexplored;
				w.previous = null;
			}
			List<Waypoint> frontier = new List<Waypoint>();
			start.g = 0f;
			start.h = (start.transform.position - goal.transform.position).magnitude;
			states[start] = NodeState.Frontier;
			frontier.Add(start);
			while (frontier.Count > 0) {
				// CompareTo puts the lowest g + h last.
				frontier.Sort();
				Waypoint current = frontier[frontier.Count - 1];
				frontier.RemoveAt(frontier.Count - 1);
				if (current == goal) {
					return true;
				}
				states[current] = NodeState.Explored;
				foreach (Waypoint next in current.neighbors) {
					NodeState state;
					if (next == null || !states.TryGetValue(next, out state) || state == NodeState.Explored) {
						continue;
					}
					float g = current.g + (current.transform.position - next.transform.position).magnitude;
					if (state == NodeState.Frontier && g >= next.g) {
						continue;
					}
					next.g = g;
					next.h = (next.transform.position - goal.transform.position).magnitude;
					next.previous = current;
					if (state == NodeState.Unexplored) {
						states[next] = NodeState.Frontier;
						frontier.Add(next);
					}
				}
			}
			return false;
		}

		private static Waypoint Nearest(List<Waypoint> group, Vector3 position) {
			Waypoint nearest = null;
			float best = float.MaxValue;
			foreach (Waypoint w in group) {
				float d = (w.transform.position - position).sqrMagnitude;
				if (d < best) {
					best = d;
					nearest = w;
				}
			}
			return nearest;
		}

		/// <summary>
		/// Pushes a point unless it is the one on top already.
		/// </summary>
		private static void Push(Stack<Vector3> path, Vector3 point) {
			if (path.Count == 0 || path.Peek() != point) {
				path.Push(point);
			}
		}

		public IPathingManager AddManagerComponent(GameObject obj) {
			if (defaultPathingType == PathingType.Waypoint) {
				return obj.AddComponent<WaypointPathingManager>();
			}
			return obj.AddComponent<StraightLinePathingManager>();
		}

		public Deferred FindPath(Vector3 origin, Vector3 destination) {
			return FindPath(origin, destination, defaultPathingType);
		}

		/// <summary>
		/// Resolves with a Stack whose top is the origin.
		/// </summary>
		public Deferred FindPath(Vector3 origin, Vector3 destination, PathingType type) {
			if (type == PathingType.Waypoint) {
				return FindWaypointPath(origin, destination);
			}
			Stack<Vector3> path = new Stack<Vector3>();
			if (type == PathingType.Navmesh) {
				NavMeshPath navPath = new NavMeshPath();
				if (NavMesh.CalculatePath(origin, destination, -1, navPath)) {
					for (int i = navPath.corners.Length - 1; i >= 0; i--) {
						path.Push(navPath.corners[i]);
					}
				}
				return Deferred.Succeed(path);
			}
			path.Push(destination);
			path.Push(origin);
			return Deferred.Succeed(path);
		}
	}
}
