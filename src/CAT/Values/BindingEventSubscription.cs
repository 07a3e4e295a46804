using System;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// A subscription to a value bound to a component's data. It has no event manager: unsubscribing
	/// removes the callback from the value that holds it, which drops the binding with its last
	/// callback.
	/// </summary>
	public class BindingEventSubscription<T> : EventSubscription
	{
		CATValue<T> owner;

		public BindingEventSubscription(Action<CATEvent> callback, bool once, string eventName, CATValue<T> owner) : base(callback, once, eventName, null)
		{
			this.owner = owner;
		}

		public override void Unsubscribe()
		{
			if(owner != null && callback != null)
			{
				owner.RemoveBindingCallback(callback);
			}
			owner = null;
			callback = null;
		}
	}
}
