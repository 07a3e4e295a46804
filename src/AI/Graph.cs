namespace EldeVia.AI {
	/// <summary>
	/// A navigation graph that registers with the pathing service (RegisterGridGraph). Nothing in the
	/// project builds one yet; routes are found over waypoints.
	/// </summary>
	public class Graph {
	}
}
