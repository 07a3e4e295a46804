/*
 * Counts how many running switches under the target objects are on and lets the evaluation
 * requirement decide the result. CallOnSwitches reads each switch's state value synchronously.
 * DoCheck compares the on tally with the total and returns the outcome in an already-resolved
 * Deferred. Validate adds a check of the target field.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Checks the state of a switch.
    /// <para>target: The Switch(es) to check the state of.</para>
    /// <para>evaluationRequirement: How many switches must be on to be true.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Checks the state of a switch.", new string[] { "target: The Switch(es) to check the state of.", "evaluationRequirement: How many switches must be on to be true." })]
    public class SwitchCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Switch(es) to check the state of.")]
        public CATarget target;

        [UnityEngine.Tooltip("How many switches must be on to be true.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public SwitchCondition()
        {
        }

        // Yields one bool per running SwitchBehavior on or under each target object. Switches
        // whose IsRunning is false are left out of both tally and total. A switch reached from two
        // target objects adds two entries.
        List<bool> CallOnSwitches(CATContext context, Func<SwitchBehavior, bool> call)
        {
            List<bool> res = new List<bool>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                SwitchBehavior[] switches = obj.GetComponentsInChildren<SwitchBehavior>();
                for (int i = 0; i < switches.Length; i++)
                {
                    if (switches[i].IsRunning)
                    {
                        res.Add(call(switches[i]));
                    }
                }
            });

            return res;
        }

        protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
        {
            List<bool> results = CallOnSwitches(context, sw => sw.state.GetValue(context));
            // Example: four running switches with three on give count 4 and passed 3, and
            // evaluationRequirement, which defaults to Any, decides the outcome. With no switches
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
