using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.AI {

	/// <summary>
	/// A waypoint for pathfinding.
	/// These are designed to be used in conjunction with the PathingService and WaypointPathingManager,
	/// so that characters can use a waypoint network to move around the scene.
	/// </summary>
	public class Waypoint : MonoBehaviour, IComparable<Waypoint> {

		/// <summary>
		/// The group this waypoint belongs to.
		/// </summary>
		public string group = "default";
		/// <summary>
		/// A list of neighboring waypoints.
		/// </summary>
		public List<Waypoint> neighbors = new List<Waypoint>();

		/// <summary>
		/// G cost. Used in pathfinding.
		/// </summary>
		[NonSerialized]
		public float g;
		/// <summary>
		/// H cost. Used in pathfinding.
		/// </summary>
		[NonSerialized]
		public float h;
		/// <summary>
		/// The predecessor waypoint. Used in pathfinding.
		/// </summary>
		[NonSerialized]
		public Waypoint previous;
		/// <summary>
		/// The waypoint's current state. Used in pathfinding.
		/// </summary>
		[NonSerialized]
		public WaypointState waypointState;

		private void OnDrawGizmos() {
			if (neighbors == null) {
				// no neighbors to draw connections to, skip
				return;
			}

			Gizmos.color = new Color(0f, 0f, 0f);
			// Null entries in neighbors are skipped, so a removed neighbor draws no line.
			foreach (var w in neighbors) {
				if (w != null) {
					Gizmos.DrawLine(transform.position, w.transform.position);
				}
			}
		}

		private void Awake() {

		}

		private void Start() {
			// Registers in Start and unregisters in OnDestroy. With no Conductor or pathing
			// service, the waypoint stays out of the network and only logs an error.
			var cond = Conductor.GetConductor();
			if (cond == null) {
				Debug.LogError("A Conductor is required for Waypoint pathing.");
				return;
			}
			var pathingService = cond.GetLocalServiceByInterface<IPathingService>();
			if (pathingService == null) {
				Debug.LogError("A PathingService is required for Waypoint pathing.");
				return;
			} else {
				pathingService.RegisterWaypoint(this);
			}
		}

		private void OnDestroy() {
			// Teardown stays silent when the Conductor or the service is already gone.
			var cond = Conductor.GetConductor();
			if (cond == null) {
				return;
			}
			var pathingService = cond.GetLocalServiceByInterface<IPathingService>();
			if (pathingService == null) {
				return;
			} else {
				pathingService.UnregisterWaypoint(this);
			}
		}


		/// <summary>
		/// Compares the f cost of this Waypoint to another's. This is used in pathfinding.
		/// </summary>
		/// <param name="other">The waypoint to compare to.</param>
		public int CompareTo(Waypoint other) {
			// Orders by f = g + h, largest first: a waypoint with f 7 returns -1 against one with
			// f 5, and equal f returns 0.
			if (g + h > other.g + other.h) {
				return -1;
			} else if (g + h == other.g + other.h) {
				return 0;
			} else {
				return 1;
			}
		}

	} // class
} // namespace
