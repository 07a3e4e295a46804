using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// This component is placed on a character as a child of a stat. It will modify the output.
	[CATegory("RPG/Stats")]
	public class StatModifier : CATComponent
	{
		// A list of modifiers to apply to the stat.
		[Tooltip("Operations to apply to the stat.")]
		public List<FloatOperation> operations;

		// Apply the modifiers on an input number.
		public virtual float Apply(CATContext context, float input)
		{
			// Go through all the modifiers.
			for(var i = 0; i < operations.Count; i++)
				input = operations[i].Apply(context, input);

			// Return output.
			return input;
		}
	}
}
