using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// This action can be used to modify a fuel value.
	[CATegory("Action/RPG/Stats")]
	[CATDescription("Modify a fuel stat by an amount.", new string[]
	{
		"target: The character whose fuel to modify.",
		"fuel: The name of the fuel to modify.",
		"amount: The amount to modify the fuel by. Negative numbers to reduce."
	})]
	public class ModifyFuelAction : CATInstantAction
	{
		// The target.
		[Tooltip("The character whose fuel to modify.")]
		public CATarget target;

		// The name of the fuel stat to modify.
		[Tooltip("The name of the fuel to modify.")]
		public StringValue fuel;

		// The amount we modify the fuel of the target.
		[Tooltip("The amount to modify the fuel by. Negative numbers to reduce.")]
		public FloatValue amount;

		// What happens when we do it.
		protected override void DoAction(CATContext context)
		{
			// Iterate through targets.
			target.WithTargets(context, delegate(GameObject obj)
			{
				// Get the ValueHolder.
				var vh = obj.GetComponent<ValueHolder>();
				// Targets without a ValueHolder or without a FuelStat under that name are skipped
				// without error.
				if (vh == null)
					return;

				// Get the stat value.
				var stat = vh[fuel.GetValue(context)] as FuelStat;

				// Check to see if real.
				if (stat == null)
					return;

				// Tell the stat its been modified.
				stat.value += amount.GetValue(context);

				// Cap the values.
				if (stat.value < 0f)
					stat.value = 0f;
				// The result is clamped to the range from 0 to max. For example, value 8, amount 5
				// and max 10 give 10. The raw field is written directly, then the change is told to
				// the fuel's listeners, as FuelStat.ModifyValue does. The max is read in the
				// context of the fuel's holder, as the fuel binds read it.
				var max = stat.maxValue.GetValue(new CATContext(context, obj));
				if (stat.value > max)
					stat.value = max;
				stat.MarkChanged(context);
			});
		}

		// Validate that this is setup properly
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("target"));
			errors.AddRange(ValidateField("fuel"));
			errors.AddRange(ValidateField("amount"));
			return errors;
		}
	}
}
