/*
 * Counts how many running doors under the target objects are open, reading each door's isOpen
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
    /// Check if a Door is open.
    /// <para>target: The Door to check.</para>
    /// <para>evaluationRequirement: How many Doors must be open to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Check if a Door is open.", new string[] { "target: The Door to check.", "evaluationRequirement: How many Doors must be open to pass." })]
    public class IsDoorOpenCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Door to check.")]
        public CATarget target;
        [UnityEngine.Tooltip("How many Doors must be open to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public IsDoorOpenCondition()
        {
        }

        // Yields one bool per running DoorBehavior on or under each target object. Non-running
        // doors are left out of both the tally and the total.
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
            List<bool> results = CallOnDoors(context, (door) => door.isOpen.GetValue(context));
            // Example: two running doors, both open, give count 2 and passed 2, and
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
