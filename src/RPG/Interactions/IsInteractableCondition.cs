/*
 * Checks each resolved target for usable interactions through its InteractionManager and turns the
 * per-target results into one pass or fail. Each target with a manager adds one to a total and
 * usually one deferred check. When all checks resolve, the true results are counted, and that
 * count and the total go to EvaluationUtilities.Evaluate with the chosen requirement.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
    [CATegory("Condition/RPG/Interaction")]
    [CATDescription("True if the target has any availabile interactions optionally of the specified type.",
        new[] {
            "target: The target to check for interactions.",
            "interactionType: If set, the target will be checked for available interactions of this type.",
            "evaluationRequirement: Determines the number of targets that must succeed the check."
        })]
    public class IsInteractableCondition : CATCondition
    {
        [Tooltip("The target to check for interactions.")]
        public CATarget target;

        [Tooltip("If set, the target will be checked for available interactions of this type.")]
        public InteractionTypeValue interactionType;

        [Tooltip("Determines the number of targets that must succeed the check.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // A null type means any available interaction counts; otherwise only the manager's
            // interaction of that type is checked.
            var inter = interactionType.GetValue(context);

            var total = 0;
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, obj => {
                var im = obj.GetComponent<InteractionManager>();
                // Targets without an InteractionManager return before total is raised, so they
                // count neither as a pass nor as a failure.
                if (im == null)
                {
                    return;
                }
                if (inter == null)
                {
                    // Passes when the manager reports at least one available interaction.
                    dlist.Add(im.GetAvailableInteractions(context).AddCallback((object res, object[] p) => {
                        var invalid = res as List<Interaction>;
                        if (invalid.Count > 0)
                        {
                            return true;
                        }
                        return false;
                    }));
                    total++;
                }
                else
                {
                    // A target that lacks an active interaction of the requested type still adds to
                    // the total but adds no result, so it counts as a failure.
                    var i = im.GetInteractionByType(inter);
                    if (i != null && i.gameObject.activeInHierarchy)
                    {
                        dlist.Add(i.CanInteract(context));
                    }
                    total++;
                }
            });
            // The gathered list can be shorter than total. Example: three targets with managers,
            // one lacking the requested type and the other two passing, give num 2 and total 3.
            return Deferred.GatherResults(dlist).AddCallback((object res, object[] p) => {
                var num = 0;
                var rlist = res as List<object>;
                for (int i = 0; i < rlist.Count; i++)
                {
                    if ((bool)rlist[i])
                    {
                        num++;
                    }
                }
                return EvaluationUtilities.Evaluate(evaluationRequirement, num, total);
            });
        }

        // Adds field checks for target and interactionType to the base results.
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("interactionType"));

            return results;
        }
    }
}
