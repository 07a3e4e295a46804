using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// This stat picks a random value between a minimum and a maximum.
	[CATegory("Custom/RPG/Stats")]
	public class RandomRangeStat : Stat
	{
		// The minimum number.
		[Tooltip("The minimum number to use.")]
		public FloatValue minimum;

		// The maximum number.
		[Tooltip("The maximum number to use.")]
		public FloatValue maximum;

		// The operations to perform on the result.
		[Tooltip("A list of operations to perform on the result.")]
		public List<FloatOperation> operations;

		#region Cached / Hidden variables
		// The cached subs
		private List<EventSubscription> subs;
		#endregion

		// Get the value.
		public override float GetValue(CATContext context)
		{
			// Get the random.
			var result = UnityEngine.Random.Range(minimum.GetValue(context), maximum.GetValue(context));

			// Go through each of the operations and apply it to the result.
			for (var i = 0; i < operations.Count; i++)
				result = operations[i].Apply(context, result);

			// Hand off to modifiers.
			result = ApplyModifiers(context, result);

			// Setup subs.
			if (subs == null)
			{
				// Create the subs list.
				subs = new List<EventSubscription>();

				// Subscribe to the range limits.
				subs.Add(minimum.Subscribe(context, delegate(CATEvent evt)
				{
					// Each call draws a new random number, so MarkChanged only asks dependents to
					// draw again, and repeated reads differ.
					MarkChanged(context);
				}));
				// Random.Range with float bounds can return either bound. If the bounds are
				// swapped, the result still falls between them.
				subs.Add(maximum.Subscribe(context, delegate(CATEvent evt)
				{
					MarkChanged(context);
				}));

				// Go through the modifying operations.
				for (var i = 0; i < operations.Count; i++)
				{
					// Subscribe to the modifier.
					subs.Add(operations[i].modifier.Subscribe(context, delegate(CATEvent evt)
					{
						// Subscriptions use the context of the first GetValue call only.
						MarkChanged(context);
					}));
				}
			}

			// Return the result.
			return result;
		}

		// Can't set for this thing.
		public override void SetValue(CATContext context, float val)
		{
		}
	}
}
