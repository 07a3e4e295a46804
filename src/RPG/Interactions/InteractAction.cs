/*
 * Starts an interaction on each target's InteractionManager and waits until all of them complete
 * before the action finishes.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Action/RPG/Interaction")]
	[CATDescription("Trigger an interaction of an optional type with the target.",
	"target: The target(s) to trigger an interaction on.",
	"interactionType: The optional interaction type to trigger. If None, either the highest priority interaction will trigger or the interaction selection window will appear.")]
	public class InteractAction : CATYieldAction
	{
		[Tooltip("The target(s) to trigger an interaction on.")]
		public CATarget target;
		[Tooltip("The optional interaction type to trigger. If None, either the highest priority interaction will trigger or the interaction selection window will appear.")]
		public InteractionTypeValue interactionType;

		protected override IEnumerator DoAction(CATContext context)
		{
			var inter = interactionType.GetValue(context);
			var dlist = new List<Deferred>();
			// The new context narrows the target list to the owner of the running context, passed
			// to each manager as the interacting party.
			var newContext = new CATContext(context, new List<UnityEngine.GameObject>() { context.owner });

			target.WithTargets(context, obj =>
			{
				// Searches parents as well, so a child object of an interactable can be targeted.
				var mgr = obj.GetComponentInParent<InteractionManager>();
				if (mgr == null)
					return;

				// A None type is passed through, leaving the choice of interaction to the manager.
				dlist.Add(mgr.Interact(newContext, inter));
			});

			// Yields on the combined Deferred of all interactions started above.
			yield return Deferred.GatherResults(dlist);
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
