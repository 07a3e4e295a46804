using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// This fuel value is used for character / skills that use a fuel resource.
	[CATegory("Custom/RPG/Stats")]
	public class FuelStat : Stat
	{
		// The value.
		[Tooltip("The current value of the fuel.")]
		public float value;

		// The maximum value.
		[Tooltip("The maximum value of the fuel.")]
		public FloatValue maxValue;

		// Get the float value.
		public override float GetValue(CATContext context)
		{
			// Get the value.
			var result = value;	

			// Tell children to do stuff.
			result = ApplyModifiers(context, result);

			// Return it.
			return result;
		}

		// Set the value.
		public override void SetValue(CATContext context, float val)
		{
			// The value is clamped to the range from 0 to max. When max is below 0, the lower
			// clamp runs last, so the value ends at 0.
			value = val;
			var max = maxValue.GetValue(context);
			if (value > max)
				value = max;
			if (value < 0f)
				value = 0f;

			MarkChanged(context);
		}

		// Alter the value and return the new amount.
		public float ModifyValue(CATContext context, float amount)
		{
			// This is the same clamp as SetValue, and it returns the stored value, which is before
			// modifiers. GetValue applies modifiers on top of it.
			value += amount;
			var max = maxValue.GetValue(context);
			if (value > max)
				value = max;
			if (value < 0f)
				value = 0f;

			MarkChanged(context);
			return value;
		}
	}
}
