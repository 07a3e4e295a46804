/*
 * Counts how many running doors under the target objects are trapped and lets the evaluation
 * requirement decide. The trapped test for each door is done synchronously over its Traps list.
 * The trapped tally and the total go to EvaluationUtilities.Evaluate, and the result is returned
 * in an already-resolved Deferred. Validate checks the target field.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Check if a Door is trapped.
    /// <para>target: The Door to check.</para>
    /// <para>evaluationRequirement: How many Doors must be trapped to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Check if a Door is trapped.", new string[] { "target: The Door to check.", "evaluationRequirement: How many Doors must be trapped to pass." })]
    public class IsDoorTrappedCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Door to check.")]
        public CATarget target;

        [UnityEngine.Tooltip("How many Doors must be trapped to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public IsDoorTrappedCondition()
        {
        }

        // Returns one bool per running DoorBehavior on each target object, the object itself
        // included. Doors that are not running add no entry.
        List<bool> CallOnDoors(CATContext context, Func<DoorBehavior, bool> call)
        {
            List<bool> res = new List<bool>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                DoorBehavior[] components = obj.GetComponentsInChildren<DoorBehavior>();
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i].IsRunning)
                    {
                        res.Add(call(components[i]));
                    }
                }
            });
            return res;
        }

        protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
        {
            // A door is trapped while any of its traps is armed.
            List<bool> results = CallOnDoors(context, door => door.Traps.Exists(trap => trap.armed.GetValue(context)));
            // Exists on an empty Traps list returns false, so a door without traps counts toward
            // count but not toward passed. Example: three running doors, one with an armed trap,
            // give count 3 and passed 1.
            int count = results.Count;
            int passed = 0;
            for (int i = 0; i < results.Count; i++)
            {
                if (results[i])
                {
                    passed++;
                }
            }

            return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, passed, count));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> v = base.Validate();
            v.AddRange(ValidateField("target"));
            return v;
        }
    }
}
