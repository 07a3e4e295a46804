/*
 * Removes the interaction of the given type from each target that has an InteractionManager, as an
 * instant action; objects without the manager are skipped.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Action/RPG/Interaction")]
	[CATDescription("Removes an interaction of a given type from the target.",
	"target: The target(s) to remove the interaction(s) from.",
	"interactionType: The interaction type to remove.")]
	public class RemoveInteractionAction : CATInstantAction
	{
		[Tooltip("The target(s) to remove the interaction(s) from.")]
		public CATarget target;
		[Tooltip("The interaction type to remove.")]
		public InteractionTypeValue interactionType;

		protected override void DoAction(CATContext context)
		{
			// Read once, so every target gets the same removal.
			var inter = interactionType.GetValue(context);

			target.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<InteractionManager>();
				if (mgr == null)
					return;

				// Nothing is recorded here, so no later step puts the interaction back.
				mgr.RemoveInteraction(inter);
			});
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("interactionType"));
			return results;
		}
	}
}
