/*
 * Runs an ability's cooldown as a yielding action. It waits the configured number of seconds, then
 * runs each child action in turn. Finally, if the ability read from the context's "Ability" scope
 * entry triggers the global cooldown, it waits for the owner's AbilityManager to run that
 * cooldown. Validation expects this stage to sit directly under an Ability.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.RPG.Abilities
{
	/// <summary>
	/// The stage where the cooldown takes place.
	/// </summary>
	[CATAllowSubObjects(new System.Type[] { typeof(CATAction) })]
	public class CooldownStage : CATYieldAction
	{
		[Tooltip("The duration of the cooldown stage.")]
		public CAT.Values.FloatValue duration;

		public CooldownStage() : base()
		{
		}

		public List<CATAction> Actions
		{
			get
			{
				return this.FilterChildren<CATAction>();
			}
		}

		protected override IEnumerator DoAction(CATContext context)
		{
            // Looked up by the "Ability" scope key; if that entry is not an AbilityValue, the
            // as-cast yields null and the GetValue call throws.
            var abil = (context.scope["Ability"] as AbilityValue).GetValue(context);
			yield return new WaitForSeconds(duration.GetValue(context));
			// Run children.
			yield return this.RunActions(Actions, context);
			// Start global cooldown if the ability is supposed to.
			if (abil.triggersGlobalCooldown.GetValue(context))
			{
				var mgr = context.owner.GetComponent<AbilityManager>();
				// Owners without an AbilityManager skip the global cooldown silently.
				if (mgr != null)
				{
					yield return mgr.StartGlobalCooldown(context);
				}
			}
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			if (transform.parent == null || transform.parent.GetComponent<Ability>() == null)
			{
				results.Add(ValidationResult.Error(this, string.Empty, "Must have an Ability as a parent."));
			}

			results.AddRange(ValidateField("duration"));
			return results;
		}
	}
}
