/*
 * Adds an interaction to every target that has an InteractionManager and takes it away again when
 * reverted on stop. DoAction remembers the interaction's type and the context, Revert uses them to
 * remove interactions of that type, and Cleanup clears both.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Action/RPG/Interaction")]
	[CATDescription("Adds a new interaction to a target with an Interaction Manager.",
	"target: The target(s) to add the interaction to.",
	"interactionValue: The interaction to add.")]
	public class AddInteractionAction : CATRevertOnStopAction
	{
		[Tooltip("The target(s) to add the interaction to.")]
		public CATarget target;
		[Tooltip("The interaction to add.")]
		public InteractionValue interactionValue;

		/// <summary>
		/// Type of the interaction added, used by Revert to pick what to remove.
		/// </summary>
		private InteractionType interactionType;
		private CATContext cachedContext;

		protected override void DoAction(CATContext context)
		{
			var inter = interactionValue.GetValue(context);
			
			target.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<InteractionManager>();
				if (mgr == null)
					return;

				interactionType = inter.interactionType;
				mgr.AddInteraction(inter);
			});

			// Kept so Revert can resolve the targets again with the same context.
			cachedContext = context;
		}

		protected override void Revert()
		{
			// Targets are resolved anew at revert time, so the set reflects the objects as they
			// are then.
			target.WithTargets(cachedContext, obj =>
			{
				var mgr = obj.GetComponent<InteractionManager>();
				if (mgr == null)
					return;

				mgr.RemoveInteraction(interactionType);
			});
		}

		protected override void Cleanup()
		{
			interactionType = null;
			cachedContext = null;
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("interactionValue"));
			return results;
		}
	}
}
