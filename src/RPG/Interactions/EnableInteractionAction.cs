/*
 * Switches the GameObject of one interaction type on or off on each target and restores the
 * earlier active state when reverted. DoAction records each changed interaction and its prior
 * activeSelf in two lists, Revert walks them back, and each change is announced through the
 * manager's "OnInteractionsChanged" event.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Action/RPG/Interaction")]
	[CATDescription("Causes interactions of a specific type to be enabled or disabled on a target. The interactions will still adhere to any conditions.",
	"target: The target(s) to enable or disable interactions on.",
	"interactionType: The type of interaction to enable or disable.", "enable: Whether to enable or disable the interaction(s).")]
	public class EnableInteractionAction : CATRevertOnStopAction
	{
		[Tooltip("The target(s) to enable or disable interactions on.")]
		public CATarget target;
		[Tooltip("The type of interaction to enable or disable.")]
		public InteractionTypeValue interactionType;
		[Tooltip("Whether to enable or disable the interaction(s).")]
		public BoolValue enable;

		/// <summary>
		/// Index-aligned with interactions: entry i is the activeSelf that interactions[i] had
		/// before DoAction.
		/// </summary>
		private List<bool> initialValues;
		private List<Interaction> interactions;

		protected override void DoAction(CATContext context)
		{
			var inter = interactionType.GetValue(context);

			initialValues = new List<bool>();
			interactions = new List<Interaction>();

			target.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<InteractionManager>();
				if (mgr == null)
					return;

				var i = mgr.GetInteractionByType(inter);
				// Targets lacking the type are left out of both lists, so Revert will not touch
				// them.
				if (i == null)
					return;

				initialValues.Add(i.gameObject.activeSelf);
				interactions.Add(i);
				i.gameObject.SetActive(enable.GetValue(context));

				mgr.FireEvent("OnInteractionsChanged", i);
			});
		}

		protected override void Revert()
		{
			for (int i = 0; i < interactions.Count; ++i)
			{
				interactions[i].gameObject.SetActive(initialValues[i]);
				// The manager is found from the interaction, searching its object and parents,
				// since the original target is not stored.
				var mgr = interactions[i].GetComponentInParent<InteractionManager>();
				if (mgr != null)
					mgr.FireEvent("OnInteractionsChanged", interactions[i]);
			}
		}

		protected override void Cleanup()
		{
			initialValues = null;
			interactions = null;
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("interactionType"));
			results.AddRange(ValidateField("enable"));
			return results;
		}
	}
}
