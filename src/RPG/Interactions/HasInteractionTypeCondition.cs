/*
 * Passes when enough targets have an InteractionManager holding the given interaction type, judged
 * by the evaluation requirement over the matching and counted targets. Passing targets are handed
 * on through newTargets.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
	[CATegory("Condition/RPG/Interaction")]
	[CATDescription("Checks whether the target has a specific interaction type. Doesn't check for availability.",
	"target: The GameObject with an Interaction Manager to check.",
	"interactionType: The type of Interaction to check.",
	"evaluationRequirement: In the case of multiple targets, the number that must have the interaction for this to pass.")]
	public class HasInteractionTypeCondition : CATCondition
	{
		[Tooltip("The GameObject with an Interaction Manager to check.")]
		public CATarget target;
		[Tooltip("The type of Interaction to check.")]
		public InteractionTypeValue interactionType;
		[Tooltip("In the case of multiple targets, the number that must have the interaction for this to pass.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var inter = interactionType.GetValue(context);

			var total = 0;
            var match = 0;
            var targets = new List<GameObject>();
			target.WithTargets(context, obj =>
			{
				var mgr = obj.GetComponent<InteractionManager>();
				if (mgr == null)
					return;

                // Only targets with an InteractionManager are counted; for four targets where one
                // lacks it and two have the type, match is 2 and total 3.
                total++;
                if (mgr.HasInteractionType(inter))
                {
                    match++;
                    targets.Add(obj);
                }
			});

            var res = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);

            // Matching targets are passed on only when the whole check passes; a failing check
            // adds nothing.
            if (res)
				newTargets.AddRange(targets);
			// The result is known at once, so the Deferred is already resolved.
			return Deferred.Succeed(res);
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
