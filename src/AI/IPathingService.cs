/*
 * Declares the pathing contracts. IPathingService registers waypoints and grid graphs and starts
 * path searches that return Deferred results. It also attaches an IPathingManager to a GameObject.
 * That manager exposes speed, destination, group and motion state, can be stopped or moved by a
 * delta, and takes event subscriptions.
 */
using UnityEngine;
using System;

using EldeVia;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AI {
	public interface IPathingManager {
		float Speed { get; set; }
		Vector3 Destination { get; set; }
		string Group { get; set; }
		bool IsMoving { get; }
		
		void Stop();
		void Move(Vector3 delta);
		Vector3 Velocity { get; }
		
		EventSubscription Subscribe(string eventName,Action<CATEvent> callback,bool once = false);
	}

	public interface IPathingService : IService {
		void RegisterWaypoint(Waypoint waypoint);
		void UnregisterWaypoint(Waypoint waypoint);
		
		void RegisterGridGraph(Graph graph);
		void UnregisterGridGraph(Graph graph);
		
		Deferred FindWaypointPath(Vector3 origin,Vector3 terminus,string groupOrGraph = "default");
		IPathingManager AddManagerComponent(GameObject obj);
	
		Deferred FindPath(Vector3 origin,Vector3 destination);
		Deferred FindPath(Vector3 origin, Vector3 destination, PathingType type);
	}
}
