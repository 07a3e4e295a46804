/*
 * Counts how many running chests under the target objects are locked and lets the evaluation
 * requirement decide the result. CallOnChests reads each chest's isLocked value synchronously.
 * DoCheck compares the locked tally with the total and wraps the outcome in an already-resolved
 * Deferred. Validate adds a check of the target field.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Check if a Chest is locked.
    /// <para>target: The Chest(s) to check.</para>
    /// <para>evaluationRequirement: How many Chests must be locked for the condition to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Check if a Chest is locked.", new string[] { "target: The Chest(s) to check.", "evaluationRequirement: How many Chests must be locked for the condition to pass." })]
    public class IsChestLockedCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Chest(s) to check.")]
        public CATarget target;

        [UnityEngine.Tooltip("How many Chests must be locked for the condition to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public IsChestLockedCondition()
        {
        }

        // The callback returns a plain bool, so nothing is gathered asynchronously. A chest whose
        // IsRunning is false adds no entry and does not count toward the total. A chest under two
        // target objects adds two entries.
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
            List<bool> results = CallOnChests(context, chest => chest.isLocked.GetValue(context));
            // Example: four running chests, two of them locked, give count 4 and passed 2. Whether
            // that passes is decided by evaluationRequirement, which defaults to Any. With zero
            // chests, count is 0.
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
