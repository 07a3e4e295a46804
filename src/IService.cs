/*
 * Base service contract: every service is also an event manager, is initialized with a Conductor,
 * and stops through a Deferred.
 */
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia {
	public interface IService : EldeVia.CAT.ICATEventManager {
		void Initialize(Conductor conductor);
		Deferred Stop();
	}
}
