/*
 * Closes the interaction selection window for each target as a one-shot action.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Action/RPG/Interaction")]
	[CATDescription("Hides the interaction selection window of a target if it is open.",
	"target: The target(s) to hide the interaction selection window of.")]
	public class HideInteractionSelectionWindowAction : CATInstantAction
	{
		[Tooltip("The target(s) to hide the interaction selection window of.")]
		public CATarget target;

		protected override void DoAction(CATContext context)
		{
			
			target.WithTargets(context, obj =>
			{
				// Searches the object and its parents, so a child of the character also works;
				// objects with no manager above them are skipped.
				var mgr = obj.GetComponentInParent<InteractionManager>();
				if (mgr == null)
					return;

				mgr.HideInteractionSelection(context);
			});
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			return results;
		}
	}
}
