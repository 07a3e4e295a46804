using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.ThreatLists
{
	// This action can be used to get the entire list of threat from a character.
	[CATegory("Action/RPG/ThreatList")]
	[CATDescription("Gets the entire threat list and stores it in a value.", new string[]
	{
		"target: The character to get the threat list of.",
		"storeIn: The value to store the list in."
	})]
	public class GetThreatListAction : CATInstantAction
	{
		// The target.
		[Tooltip("The character to get the threat list of.")]
		public CATarget target;

		// The value to store what we pick in.
		[Tooltip("The value to store the list in.")]
		public ValueReference storeIn;

		// What happens when we do it.
		protected override void DoAction(CATContext context)
		{
			// Iterate through targets.
			target.WithTargets(context, delegate (GameObject obj)
			{
				// Get the threat manager.
				var mgr = obj.GetComponent<ThreatManager>();
				// This stores the manager's Threats directly. When there are several targets, the
				// last one wins.
				if (mgr == null)
					return;

				// Set the value.
				storeIn.SetValue(context, mgr.Threats);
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
