/*
 * Checks whether targets are alive by reading each CombatManager's IsAlive flag. Objects without a
 * CombatManager are not counted. Living ones count as matches and are passed on in newTargets, so
 * later components act only on them, and the evaluation requirement decides the result from match
 * and total.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
	[CATDescription("Checks if the target(s) are alive.",
		"target: The target(s) to check.",
		"evaluationRequirement: How many target(s) must be alive.")]
    [CATegory("Condition/RPG/Combat")]
	public class IsAliveCondition : CATCondition
    {
		[Tooltip("The target(s) to check.")]
		public CATarget target;
		[Tooltip("How many target(s) must be alive.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var match = 0;
			var total = 0;
			this.target.WithTargets(context, delegate (GameObject obj) {
				var combatManager = obj.GetComponent<CombatManager>();
				if(combatManager == null)
				{
					return;
				}
				total++;
				if (combatManager.IsAlive)
				{
					++match;
					// Dead targets are dropped from the targets handed onward.
					newTargets.Add(obj);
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
