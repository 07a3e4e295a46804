using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Set the armed state of a Trap.
    /// </summary>
    /// <param name="target">The Trap to change the state of.</params>
    /// <param name="arm">Whether to arm or disarm the Trap.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Set the armed state of a Trap.",
        "target: The Trap to change the state of.",
        "arm: Whether to arm or disarm the Trap."
    )]
    public class SetTrapArmedAction : CATRevertOnStopAction
    {
        [Tooltip("The Trap to change the state of.")]
        public CATarget target;
        [Tooltip("Whether to arm or disarm the Trap.")]
        public BoolValue arm;

        /// <summary>
        /// traps and originalValues are parallel lists, so entry i of each belongs to the same
        /// trap.
        /// </summary>
        private List<TrapBehavior> traps;
        private List<bool> originalValues;
        private CATContext cachedContext;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            traps = new List<TrapBehavior>();
            originalValues = new List<bool>();
            // Revert takes no context, so the one from DoAction is kept for it.
            cachedContext = context;

            target.WithTargets(context, (obj) =>
            {
                TrapBehavior[] temptraps = obj.GetComponentsInChildren<TrapBehavior>();
                for (int i = 0; i < temptraps.Length; i++)
                {
                    // Traps that are not running are neither recorded nor changed, so Revert never
                    // touches them.
                    if (!temptraps[i].IsRunning)
                    {
                        continue;
                    }
                    traps.Add(temptraps[i]);
                    // The armed state has to be read before SetArmed, or Revert would restore the
                    // new value.
                    originalValues.Add(temptraps[i].armed.GetValue(context));
                    // arm is evaluated again for each trap, always with the action's context.
                    temptraps[i].SetArmed(context, arm.GetValue(context));
                }
            });
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            // Dropping the lists and context releases references to scene objects once the action
            // is done.
            traps = null;
            originalValues = null;
            cachedContext = null;
        }

        /// <summary>
        /// Revert the armed values of effected traps to their original values.
        /// </summary>
        protected override void Revert()
        {
            // Each recorded trap gets back the armed state it had when DoAction ran.
            for (int i = 0; i < traps.Count; i++)
            {
                traps[i].SetArmed(cachedContext, originalValues[i]);
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("arm"));
            return results;
        }
    }
}
