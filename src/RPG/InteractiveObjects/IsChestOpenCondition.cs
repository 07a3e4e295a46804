/*
 * Counts how many running chests under the target objects are open, reading each chest's isOpen
 * value synchronously. The open tally and the total go to EvaluationUtilities.Evaluate with the
 * chosen requirement. The result is returned in an already-resolved Deferred. Validate checks only
 * the target field.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Check if a Chest is open.
    /// <para>target: The Chest to check.</para>
    /// <para>evaluationRequirement: How many Chests must be open to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Check if a Chest is open.", new string[] { "target: The Chest to check.", "evaluationRequirement: How many Chests must be open to pass." })]
    public class IsChestOpenCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Chest to check.")]
        public CATarget target;
        [UnityEngine.Tooltip("How many Chests must be open to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public IsChestOpenCondition()
        {
        }

        // Yields one bool per running ChestBehavior on or under each target object. Non-running
        // chests are left out of both the tally and the total.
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
            List<bool> results = CallOnChests(context, chest => chest.isOpen.GetValue(context));
            // Example: three running chests with one open give count 3 and passed 1, and
            // evaluationRequirement decides the outcome. An empty target set gives count 0.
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
