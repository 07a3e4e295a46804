using System;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// A value component whose value is a CATValue: a value of its own, a reference to a value held
	/// elsewhere, or an object (or its member) that is the value.
	/// </summary>
	/// <typeparam name="T">The type of the value.</typeparam>
	public class ValueReferenceComponent<T> : CATCustomValueComponent<T>
	{
		public CATValue<T> value;

		public override T GetValue(CATContext context)
		{
			return value.GetValue(context);
		}

		public override void SetValue(CATContext context, T val)
		{
			value.SetValue(context, val);
			// A referenced value fires its own events; a value of its own is announced here.
			if(!value.IsReference)
			{
				MarkChanged(context);
			}
		}

		/// <summary>
		/// Follows the referenced value; a value of its own is followed through this component's
		/// holder.
		/// </summary>
		public override EventSubscription Subscribe(CATContext context, Action<CATEvent> callback, bool once = false)
		{
			EventSubscription subscription = value.Subscribe(context, callback, once);
			return subscription != null ? subscription : base.Subscribe(context, callback, once);
		}
	}
}
