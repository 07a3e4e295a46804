/*
 * Counts how many running doors under the target objects are locked and lets the evaluation
 * requirement decide the result. CallOnDoors reads each door's isLocked value synchronously.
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
    /// Check if a Door is locked.
    /// <para>target: The Door(s) to check.</para>
    /// <para>evaluationRequirement: How many Doors must be locked for the condition to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Check if a Door is locked.", new string[] { "target: The Door(s) to check.", "evaluationRequirement: How many Doors must be locked for the condition to pass." })]
    public class IsDoorLockedCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Door(s) to check.")]
        public CATarget target;

        [UnityEngine.Tooltip("How many Door must be locked for the condition to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public IsDoorLockedCondition()
        {
        }

        // The callback returns a plain bool, so no deferreds are gathered. A door whose IsRunning
        // is false adds no entry and does not count toward the total. A door reachable from two
        // target objects adds two entries.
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
            List<bool> results = CallOnDoors(context, door => door.isLocked.GetValue(context));
            // Example: five running doors, three of them locked, give count 5 and passed 3. The
            // result then depends on evaluationRequirement, which defaults to Any. With no doors
            // found, count is 0.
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
