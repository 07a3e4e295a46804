/*
 * Casts abilities at the resolved targets. First it casts each child Ability in order, awaiting
 * each cast before the next, with all of them sharing one context built from the parent context
 * and the targets. Then, if abilityName is non-empty, it asks the conductor's ability service for
 * the bundled ability, instantiates it under this action and casts it with the same context. The
 * copy is destroyed once that cast calls back. The named ability's load and cast are not waited
 * on, so the action can finish before they do.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Action/RPG/Abilities")]
	[CATAllowSubObjects(new System.Type[] { typeof(Ability) })]
	[CATDescription("Immediately cast an ability on a target. The ability can either be childed to this action, or the abilityName field can be used to specify it.", new string[] {
		"target: the target of the ability.",
		"bundleName: the asset bundle to load the ability from.",
		"abilityName: the name of the ability. This is optional. It is also possible to child abilities to this action and they will be cast."
	})]
	public class RunAbilityAction : CATYieldAction
	{
		[Tooltip("the target of the ability.")]
		public CATarget target;
		[Tooltip("The asset bundle to load the ability from.")]
		public CAT.Values.AssetBundleNameValue bundleName;
		[Tooltip("the name of the ability. This is optional. It is also possible to child abilities to this action and they will be cast.")]
		public CAT.Values.StringValue abilityName;

		public List<Ability> Abilities
		{
			get
			{
				return this.FilterChildren<Ability>();
			}
		}

		protected override IEnumerator DoAction(CATContext context)
		{
			// Preload any children abilities.
			var abilities = this.Abilities;

			var targets = this.target.GetTargets(context);
			// Make a new context that sets the targets of the child abilities.
			var newContext = new CATContext(context, targets);

			// All children should be given the same context.
			for (int i = 0; i < abilities.Count; i++)
			{
				var abil = abilities[i];

				yield return abil.Cast(newContext);
			}

			// Now see if there is an ability.
			var aname = abilityName.GetValue(context);
			// A null or empty name skips the lookup; a missing conductor or service skips it too,
			// without error.
			if (!string.IsNullOrEmpty(aname))
			{
				var cond = Conductor.GetConductor();
				if (cond != null)
				{
					var service = cond.GetLocalServiceByInterface<IAbilityService>();
					if (service != null)
					{
						service.GetAbility(new BundledItemReference()
						{
							assetBundleName = bundleName.GetValue(context),
							assetName = abilityName.GetValue(context)
						}).AddCallback((res, p) =>
						{
							Ability abil = res as Ability;
							if (abil != null)
							{
								// A fresh instance parented to this transform is cast, never the
								// loaded asset itself, and that instance is destroyed in the
								// cast's callback.
								Ability newAbil = GameObject.Instantiate(abil, this.transform);
								newAbil.Cast(newContext).AddCallback((res2, pp) =>
								{
									GameObject.Destroy(newAbil.gameObject);
									return res2;
								});
							}
							return null;
						});
					}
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
