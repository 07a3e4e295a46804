/*
 * Acts as a condition node that decides whether the resolved doors can be opened by the resolved
 * opener characters. DoCheck builds a child context whose targets are the openers. CallOnDoors
 * asks each running DoorBehavior on or under every target object for a deferred CanOpen answer.
 * Once all answers resolve, the callback counts the true ones and passes that tally, the total and
 * the requirement to EvaluationUtilities.Evaluate. Validate appends checks for target and opener
 * to the base checks.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Checks if a Door can be opened.
    /// <para>target: The Door to check.</para>
    /// <para>opener: The character opening the Door.</para>
    /// <para>evaluationRequirement: How many Doors must be openable to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Checks if a Door can be opened.", new string[] { "target: The Door to check.", "opener: The character opening the Door.", "evaluationRequirement: How many Doors must be openable to pass." })]
    public class CanOpenDoorCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Door to check.")]
        public CATarget target;
        [UnityEngine.Tooltip("The character opening the Door.")]
        public CATarget opener;

        [UnityEngine.Tooltip("How many Door must be openable to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public CanOpenDoorCondition()
        {
        }
        // Yields one deferred per running DoorBehavior on each target object, the object itself
        // included. A door reachable from two target objects, such as a parent and its child, is
        // asked twice and counted twice.
        List<Deferred> CallOnDoors(CATContext context, Func<DoorBehavior, Deferred> call)
        {
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                DoorBehavior[] components = obj.GetComponentsInChildren<DoorBehavior>();
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i].IsRunning)
                    {
                        dlist.Add(call(components[i]));
                    }
                }
            });
            return dlist;
        }

        protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
        {
            // CanOpen receives a context whose targets are the openers, not the doors. Door lookup
            // still resolves target in the outer context.
            CATContext newContext = new CATContext(context, opener.GetTargets(context));
            return Deferred.GatherResults(CallOnDoors(context, door => door.CanOpen(newContext))).AddCallback(
                (object res, object[] p) =>
                {
                    // Every entry is unboxed as bool, so each CanOpen deferred must resolve to a
                    // bool or the cast throws. Example: four running doors with one openable give
                    // count 4 and passed 1. No running doors give count 0.
                    List<object> results = res as List<object>;
                    int count = results.Count;
                    int passed = 0;
                    for (int i = 0; i < results.Count; i++)
                    {
                        if ((bool)results[i])
                        {
                            passed++;
                        }
                    }

                    return EvaluationUtilities.Evaluate(evaluationRequirement, passed, count);
                });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> v = base.Validate();
            v.AddRange(ValidateField("target"));
            v.AddRange(ValidateField("opener"));
            return v;
        }
    }
}
