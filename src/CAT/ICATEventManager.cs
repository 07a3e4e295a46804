/*
 * Named-event contract: Subscribe returns the handle that Unsubscribe takes, and once asks for a
 * single delivery.
 */
using System;

namespace EldeVia.CAT {
	public interface ICATEventManager {
		EventSubscription Subscribe(string eventName, Action<CATEvent> callback, bool once = false);
		void Unsubscribe(string eventName, EventSubscription callbackHolder);
		
		void FireEvent(string eventName, object data);
	}
}
