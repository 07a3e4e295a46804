/*
 * Enumerations for pathing: waypoint and search-node states, pathing methods, and eight compass
 * directions plus unknown.
 */
namespace EldeVia.AI {
	public enum WaypointState {
		Default,
		Open,
		Closed
	}
	
	public enum NodeState {
		Unexplored,
		Frontier,
		Explored
	}
	
	public enum PathingType {
		Navmesh,
		Waypoint,
		StraightLine
	}

	public enum AgentDirection2D {
		unknown,
		N,
		NE,
		E,
		SE,
		S,
		SW,
		W,
		NW
	}
}
