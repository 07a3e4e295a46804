using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Action/RPG/Abilities")]
	[CATDescription("Immediately casts an ability.", "caster: The character casting the ability.", "target: The target of the ability.", "ability: The ability to cast.")]
	public class CastAbilityAction : CATYieldAction
	{
		[Tooltip("The character casting the ability.")]
		public CATarget caster;
		[Tooltip("The target of the ability.")]
		public CATarget target;
		[Tooltip("The ability to cast.")]
		public CATarget ability;

		/// <summary>
		/// Casts for each caster in turn and waits for each cast to finish before starting the
		/// next. Casters without an AbilityManager are skipped.
		/// </summary>
		protected override System.Collections.IEnumerator DoAction(CATContext context)
		{
			List<GameObject> cobjs = caster.GetTargets(context);
			for (int index = 0; index < cobjs.Count; ++index)
			{
				GameObject obj = cobjs[index];
				AbilityManager am = obj.GetComponent<AbilityManager>();
				if (am == null) continue;
				
				List<GameObject> targets = target.GetTargets(context);
				// With an Owner target, the combat manager's current target is added to the target
				// list when it is set, so the caster stays in the list as well.
				if (target.type == CATargetType.Owner)
				{
					// The combat manager has an interns target. If it's there, and
					// we're targeting ourself, assume that the target is the internal target.
					RPG.Combat.CombatManager cm = obj.GetComponent<RPG.Combat.CombatManager>();
					if (cm != null && cm.target.GetValue(context) != null)
						targets.Add(cm.target.GetValue(context));
				}

				// Only the first object the ability target resolves to is cast.
				GameObject go = ability.First(context);
				if (go == null) continue;
				Ability abil = go.GetComponent<Ability>();
				if (abil == null) continue;

				yield return am.Cast(context, abil, targets);
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> ret = base.Validate();
			ret.AddRange(ValidateField("caster"));
			ret.AddRange(ValidateField("target"));
			ret.AddRange(ValidateField("ability"));
			return ret;
		}
	}
}
