using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Base of the services that the Conductor finds and initializes. It gives them the event
	/// members of an ICATEventManager (local and global); each service declares its own
	/// Initialize(Conductor) and Stop() for IService.
	/// </summary>
	[CATegory("Services")]
	public abstract class ServiceBehaviour : CATEventManager
	{
	}
}
