using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Stats
{
	// Applys modifiers to a named stat on a target.
	[CATegory("Action/RPG/Stats")]
	[CATAllowSubObjects(typeof(StatModifier))]
	[CATDescription("Apply childed Stat Modifiers to a target's stat.", new string[]
	{
		"target: The character to apply the modifiers to.",
		"stat: The name of the stat to apply the modifiers to."
	})]
	public class ApplyStatModifierAction : CATRevertOnStopAction
	{
		// The character to apply the modifiers to.
		[Tooltip("The character to apply the modifiers to.")]
		public CATarget target;

		// The name of the stat to apply the modifiers to.
		[Tooltip("The name of the stat to apply the modifiers to.")]
		public StringValue stat;

		// Re-read from the children on every call, so Revert removes whatever modifiers are
		// childed at that moment, which may differ from those applied in DoAction.
		public List<StatModifier> Modifiers => FilterChildren<StatModifier>();

		#region Cached variables
		// A cached copy of all the stats that were affected.
		private List<Stat> affectedStats;

		// A cached copy of the context.
		private CATContext cachedContext;
		#endregion

		// When we run this action, copy the childed modifiers onto the named stat of each target.
		protected override void DoAction(CATContext context)
		{
			// Cache us stuff.
			affectedStats = new List<Stat>();
			// The context is kept because Revert receives none, and RemoveModifier needs one to
			// mark the stat changed.
			cachedContext = context;

			// Go through the targets.
			target.WithTargets(context, delegate(GameObject obj)
			{
				// Get the value holder.
				var vh = obj.GetComponent<ValueHolder>();
				// Targets without a ValueHolder, or whose named value is not a Stat, are skipped
				// and leave no revert record.
				if (vh == null)
					return;

				// The value from the stat.
				var statVal = vh[stat.GetValue(context)] as Stat;
				if (statVal == null)
					return;

				// Tell our modifiers to apply.
				var modifiers = Modifiers;
				for (var i = 0; i < modifiers.Count; i++)
					statVal.AddModifier(context, modifiers[i]);

				// Add us to our affected stats.
				affectedStats.Add(statVal);
			});
		}

		// Remove the modifiers.
		protected override void Revert()
		{
			// Get the modifiers.
			var modifiers = Modifiers;

			// Go through each affected stat.
			for (var i = 0; i < affectedStats.Count; i++)
			{
				// Removal goes by modifier name, and RemoveModifier finds a single child per call,
				// so each pass removes one copy, even if the stat holds several copies of that
				// name.
				for (var j = 0; j < modifiers.Count; j++)
					affectedStats[i].RemoveModifier(cachedContext, modifiers[j].name);
			}
		}

		// Clean up
		protected override void Cleanup()
		{
			// The cached state is dropped after base cleanup, so a Revert that ran after this
			// point would meet a null list.
			base.Cleanup();
			cachedContext = null;
			affectedStats = null;
		}

		// Validate that this is setup properly
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("target"));
			errors.AddRange(ValidateField("stat"));
			return errors;
		}
	}
}
