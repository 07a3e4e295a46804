/*
 * Checks whether targets have a combat target chosen, and passes those combat targets on. Only
 * objects with a CombatManager count toward the total. Each one whose target value is set counts
 * as a match and adds that combat target, not itself, to newTargets, and the evaluation
 * requirement decides the result from match and total.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
	[CATDescription("This condition is true if the target(s) have a combat target set. Typically, this is used in an Effect Group to collect the target.",
		"target: The target(s) to evaluate for a combat target.",
		"evaluationRequirement: How many target(s) must have a combat target.")]
    [CATegory("Condition/RPG/Combat")]
	public class CombatTargetCondition : CATCondition
    {
		[Tooltip("The target(s) to evaluate for a combat target.")]
		public CATarget target;
		[Tooltip("How many target(s) must have a combat target.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var match = 0;
			var total = 0;
			this.target.WithTargets(context, delegate (GameObject obj) {
				var cm = obj.GetComponent<CombatManager>();
				if(cm == null)
				{
					return;
				}
				total++;
				var combatTarget = cm.target.GetValue(context);
				if(combatTarget != null)
				{
					// Later components receive the chosen combat targets rather than the objects
					// that were checked.
					newTargets.Add(combatTarget);
					++match;
				}
			});
			return Deferred.Succeed(EvaluationUtilities.Evaluate(this.evaluationRequirement, match, total));
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			return results;
		}
    }
}
