using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// This stat is derived from a base stat.
	[CATegory("Custom/RPG/Stats")]
	public class DerivedStat : Stat
	{
		// The base value.
		[Tooltip("The base stat to derive from.")]
		public FloatValue baseStat = new FloatValue(CATargetType.Owner);

		// The operations to perform on the base stat.
		[Tooltip("A list of operations to perform on the base stat.")]
		public List<FloatOperation> operations;

		#region Cached / Hidden variables
		// The cached subs
		private List<EventSubscription> subs;
		#endregion

		// Get the value.
		public override float GetValue(CATContext context)
		{
			// Get the base value.
			var result = baseStat.GetValue(context);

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

				// Subscribe to the base stat.
				subs.Add(baseStat.Subscribe(context, delegate(CATEvent evt)
				{
					// A change in the base value or in any operation operand marks this stat
					// changed, so dependents recompute it.
					MarkChanged(context);
				}));

				// Go through the modifying operations.
				for (var i = 0; i < operations.Count; i++)
				{
					// Subscribe to the modifier.
					subs.Add(operations[i].modifier.Subscribe(context, delegate(CATEvent evt)
					{
						// The subscriptions are made once, with the first caller's context, and
						// are not renewed when later callers pass another context.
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
