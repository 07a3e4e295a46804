using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// This stat will return a float value as the stat.
	[CATegory("Custom/RPG/Stats")]
	public class BaseStat : Stat
	{
		// The value.
		[Tooltip("The value of the stat.")]
		public FloatValue value;

		// Get the float value.
		public override float GetValue(CATContext context)
		{
			// Get the value.
			var result = value.GetValue(context);

			// Tell children to do stuff.
			result = ApplyModifiers(context, result);

			// Return it.
			return result;
		}

		// Can't set for this thing.
		public override void SetValue(CATContext context, float val)
		{
		}
	}
}
