using UnityEngine;

namespace EldeVia.AI {
	public static class PathingExtensions {
		/// <summary>
		/// The object's pathing manager; when it has none, the pathing service adds one. Null when
		/// there is neither a manager nor a pathing service.
		/// </summary>
		public static IPathingManager GetOrAddPathingManager(this GameObject obj) {
			IPathingManager manager = obj.GetComponent<IPathingManager>();
			if (manager != null) {
				return manager;
			}
			Conductor cond = Conductor.GetConductor();
			IPathingService pathingService = cond == null ? null : cond.GetLocalServiceByInterface<IPathingService>();
			if (pathingService == null) {
				Debug.LogWarning("A PathingService is required to add a pathing manager.", obj);
				return null;
			}
			return pathingService.AddManagerComponent(obj);
		}
	}
}
