/*
 * Combines the results of its child conditions into one pass or fail. DoCheck starts a Check on
 * each direct child Transform that carries a CATCondition and whose GameObject is itself active.
 * It gathers the resulting Deferreds in a DeferredList, counts the children that succeeded with
 * true, and tests that count against evaluationRequirement. Validate walks the same children with
 * the same filters and warns when none qualify, so the two loops must stay in step.
 */
using System.Collections.Generic;

using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Condition/Utility")]
    [CATAllowSubObjects(typeof(CATCondition))]
    [CATDescription(
        "Evaluates one or more child conditions using the evaluation requirement to determine if the condition passes.",
        "evaluationRequirement: Determines how many child conditions must succeed in order to be true."
        )]
    public class ConditionList : CATCondition
    {
        [Tooltip("Determines how many child conditions must succeed in order to be true.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            List<Deferred> subRequests = new List<Deferred>();

            for (int i = 0; i < transform.childCount; i++)
            {
                CATCondition condition = transform.GetChild(i).GetComponent<CATCondition>();

                if (condition == default)
                {
                    continue;
                }

                // Only activeSelf is tested, so a child whose own flag is on still takes part even
                // when an ancestor is inactive.
                if (!condition.gameObject.activeSelf)
                {
                    continue;
                }

                // Every child receives the same context and the same newTargets list, so targets
                // added by any child accumulate in one list.
                subRequests.Add(condition.Check(context, newTargets));
            }

            // With no qualifying children the list passes whatever evaluationRequirement is set
            // to, including All and None.
            if (subRequests.Count == 0)
            {
                return Deferred.Succeed(true);
            }

            return new DeferredList(subRequests).AddBoth(delegate (object res, object[] args)
            {
                List<DeferredListEntry> results = res as List<DeferredListEntry>;

                int successes = 0;

                for(int i = 0; i < results.Count; i++)
                {
                    // A child whose Deferred failed counts the same as one that returned false.
                    if(results[i].isSuccess && ((bool)results[i].result))
                    {
                        successes++;
                    }
                }

                if(successes == 0 && evaluationRequirement == EvaluationRequirement.None)
                {
                    return (object)true;
                }

                if (successes > 0 && evaluationRequirement == EvaluationRequirement.Any)
                {
                    return (object)true;
                }

                // One means exactly one: with two successes the check falls through to false.
                if (successes == 1 && evaluationRequirement == EvaluationRequirement.One)
                {
                    return (object)true;
                }

                // Example: three children with two true gives 2 != 3, so All fails while Any
                // passes.
                if (successes == results.Count && evaluationRequirement == EvaluationRequirement.All)
                {
                    return (object)true;
                }

                return (object)false;
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            int numConditions = 0;

            for (int i = 0; i < transform.childCount; i++)
            {
                CATCondition condition = transform.GetChild(i).GetComponent<CATCondition>();

                if (condition == default)
                {
                    continue;
                }

                if (!condition.gameObject.activeSelf)
                {
                    continue;
                }

                numConditions++;
            }

            if(numConditions == 0)
            {
                errors.Add(ValidationResult.Warning(this, string.Empty, "No child conditions have been added. This is probably not what you want."));
            }

            return errors;
        }
    }
}
