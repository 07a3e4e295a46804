/*
 * Grants an ability, named by bundle and asset name, to every target that carries an
 * AbilityManager. On Revert it removes the ability by name from exactly those managers. DoAction
 * records the managers and the resolved name in fields so Revert can reach them. Revert relies on
 * the list DoAction filled, so it must run before Cleanup clears that list.
 */
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Action/RPG/Abilities")]
	[CATDescription("Grant an ability to a caster. Can optionally be removed when the action stops.", new string[] {
		"target: The target caster to give the ability to.",
		"abilityName: The name of the ability to grant."
	})]
	public class GrantAbilityAction : CATRevertOnStopAction
	{
		[Tooltip("The target caster to give the ability to.")]
		public CATarget target;
		[Tooltip("The bundle the ability is in.")]
		public CAT.Values.AssetBundleNameValue bundleName;
		[Tooltip("The name of the ability to grant.")]
		public CAT.Values.StringValue abilityName;

		// Not serialized fields.
		private List<AbilityManager> managers;
		// Resolved once per run, so Revert removes the same name even if abilityName would
		// evaluate differently later.
		private string aName;

		public GrantAbilityAction() : base()
		{

		}

		protected override void DoAction(CATContext context)
		{
			managers = new List<AbilityManager>();

			aName = this.abilityName.GetValue(context);
			target.WithTargets(context, (obj) =>
			{
				var mgr = obj.GetComponent<AbilityManager>();
				// Targets without an AbilityManager are skipped and not recorded, so Revert never
				// touches them.
				if (mgr == null) return;

				managers.Add(mgr);
				mgr.GrantAbility(new BundledItemReference()
				{
					assetBundleName = bundleName.GetValue(context),
					assetName = abilityName.GetValue(context)
				});
			});
		}

		protected override void Cleanup()
		{
			managers = null;
			base.Cleanup();
		}

		protected override void Revert()
		{
			for (int i = 0; i < managers.Count; i++)
			{
				managers[i].RemoveAbility(aName);
			}
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(this.ValidateField("target"));
			results.AddRange(this.ValidateField("abilityName"));
			return results;
		}
	}
}
