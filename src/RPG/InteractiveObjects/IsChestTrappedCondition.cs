/*
 * Counts how many running chests under the target objects are trapped and lets the evaluation
 * requirement decide. The trapped test for each chest is done synchronously over its Traps list.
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
    /// Check if a Chest is trapped.
    /// <para>target: The Chest to check.</para>
    /// <para>evaluationRequirement: How many Chests must be trapped to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Check if a Chest is trapped.", new string[] { "target: The Chest to check.", "evaluationRequirement: How many Chests must be trapped to pass." })]
    public class IsChestTrappedCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Chest to check.")]
        public CATarget target;

        [UnityEngine.Tooltip("How many Chests must be trapped to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public IsChestTrappedCondition()
        {
        }

        // Returns one bool per running ChestBehavior on each target object, the object itself
        // included. Chests that are not running add no entry.
        List<bool> CallOnChests(CATContext context, Func<ChestBehavior, bool> call)
        {
            List<bool> res = new List<bool>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                ChestBehavior[] components = obj.GetComponentsInChildren<ChestBehavior>();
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
            // A chest is trapped while any of its traps is armed.
            List<bool> results = CallOnChests(context, chest => chest.Traps.Exists(trap => trap.armed.GetValue(context)));
            // Exists on an empty Traps list returns false, so a chest without traps counts toward
            // count but not toward passed. Example: two running chests, one with an armed trap,
            // give count 2 and passed 1.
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
