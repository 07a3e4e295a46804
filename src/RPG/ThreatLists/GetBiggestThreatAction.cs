using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.ThreatLists
{
	// This action can be used to get the biggest threat from a character.
	[CATegory("Action/RPG/ThreatList")]
	[CATDescription("Sets a value to the biggest threat of a target.", new string[]
	{
		"target: The target to get the biggest threat of.",
		"storeIn: The value to store the threat in."
	})]
	public class GetBiggestThreatAction : CATInstantAction
	{
		// The target.
		[Tooltip("The target to get the biggest threat of.")]
		public CATarget target;

		// The value to store what we pick in.
		[Tooltip("The value to store the threat in.")]
		public ValueReference storeIn;

		// What happens when we do it.
		protected override void DoAction(CATContext context)
		{
			// Iterate through targets.
			target.WithTargets(context, delegate (GameObject obj)
			{
				// Get the threat manager.
				var mgr = obj.GetComponent<ThreatManager>();
				// When several targets have managers, each one overwrites storeIn, so the last
				// target visited wins.
				if (mgr == null)
					return;

				// Set the value.
				storeIn.SetValue(context, mgr.TopThreat);
			});
		}

		// Validate that this is setup properly
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("target"));
			errors.AddRange(ValidateField("storeIn"));
			return errors;
		}
	}
}
