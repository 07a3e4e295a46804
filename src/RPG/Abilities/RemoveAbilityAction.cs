/*
 * Removes a named ability from every target with an AbilityManager and keeps what each removal
 * returned, so Revert can grant those same references back. managers and refs gain one entry each
 * per manager, in step, which lets Revert pair them by index.
 */
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Action/RPG/Abilities")]
	[CATDescription("Remove an ability from a caster. Optionally return it when the action finishes.", new string[] {
		"target: the caster to remove the ability from.",
		"abilityName: the name of the ability to remove."
	})]
	public class RemoveAbilityAction : CATRevertOnStopAction
	{
		[Tooltip("the caster to remove the ability from.")]
		public CATarget target;
		[Tooltip("the name of the ability to remove.")]
		public CAT.Values.StringValue abilityName;

		// Not serialized fields.
		private List<AbilityManager> managers;
		private string aName;
		// Parallel to managers: refs[i] is what managers[i].RemoveAbility returned, possibly null.
		private List<BundledItemReference> refs;

		public RemoveAbilityAction() : base()
		{
		}

		protected override void DoAction(CATContext context)
		{
			managers = new List<AbilityManager>();
			aName = this.abilityName.GetValue(context);
			refs = new List<BundledItemReference>();

			target.WithTargets(context, (obj) =>
			{
				var mgr = obj.GetComponent<AbilityManager>();
				if (mgr == null) return;

				managers.Add(mgr);
				refs.Add(mgr.RemoveAbility(aName));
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
				// A null reference means the removal returned nothing for that manager, so there
				// is nothing to grant back to it.
				if (refs[i] != null)
				{
					managers[i].GrantAbility(refs[i]);
				}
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
