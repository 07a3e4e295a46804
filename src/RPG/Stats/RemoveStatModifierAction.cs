using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// Removes a modifier to a named stat on a target.
	[CATegory("Action/RPG/Stats")]
	[CATDescription("Remove a named stat modifier from a target's stat.", new string[]
	{
		"target: The Character to remove the modifier from.",
		"stat: The name of the Stat to remove the modifier from.",
		"modifier: The name of the modifier to remove."
	})]
	public class RemoveStatModifierAction : CATInstantAction
	{
		// The character to remove the modifier from.
		[Tooltip("The Character to remove the modifier from.")]
		public CATarget target;

		// The name of the stat to remove the modifier from.
		[Tooltip("The name of the Stat to remove the modifier from.")]
		public StringValue stat;

		// The name of the modifier to remove.
		[Tooltip("The name of the modifier to remove.")]
		public StringValue modifier;

		// When we run this action, remove the named modifier from the named stat of each target.
		protected override void DoAction(CATContext context)
		{
			// Go through the targets.
			target.WithTargets(context, delegate(GameObject obj)
			{
				// Get the value holder.
				var vh = obj.GetComponent<ValueHolder>();
				// A missing ValueHolder or Stat ends the work for that target only, and the other
				// targets still run.
				if (vh == null)
					return;

				// The value from the stat.
				var statVal = vh[stat.GetValue(context)] as Stat;
				// A modifier name that is not found under the stat is ignored, because the bool
				// result of RemoveModifier is discarded.
				if (statVal == null)
					return;

				// Remove the modifier.
				statVal.RemoveModifier(context, modifier.GetValue(context));
			});
		}

		// Validate that this is setup properly
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("target"));
			errors.AddRange(ValidateField("stat"));
			errors.AddRange(ValidateField("modifier"));
			return errors;
		}
	}
}
