/*
 * Contract for a protocol-specific factory that resolves a service location to a Deferred service
 * and disconnects everything.
 */
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia {
	public interface IConnectionFactory {
		string GetProtocol();
		Deferred GetService(ServiceLoc serviceLoc);
		void DisconnectAll();
	}
}
