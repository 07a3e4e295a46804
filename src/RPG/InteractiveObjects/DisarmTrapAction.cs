/*
 * Tries to disarm every running Trap found on or under each target object, once for each disarmer
 * object. The disarmer set is resolved again inside the trap loop, so a target with 2 running
 * traps and 3 disarmer objects gets 6 AttemptDisarm calls. Whether each attempt succeeds is
 * decided by the trap, not here.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Attempt to disarm a Trap.
    /// </summary>
    /// <param name="target">The Trap to disarm.</param>
    /// <param name="disarmer">The entity disarming the Trap.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Attempt to disarm a Trap.",
        "target: The Trap to disarm.",
        "disarmer: The entity disarming the Trap."
    )]
    public class DisarmTrapAction : CATInstantAction
    {
        [Tooltip("The Trap to disarm.")]
        public CATarget target;
        [Tooltip("The entity disarming the Trap.")]
        public CATarget disarmer;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (obj) =>
            {
                TrapBehavior[] traps = obj.GetComponentsInChildren<TrapBehavior>();
                for (int i = 0; i < traps.Length; i++)
                {
                    // A trap that is not running is skipped before the disarmer set is resolved,
                    // so no attempt is made against it.
                    if (!traps[i].IsRunning)
                    {
                        continue;
                    }
                    disarmer.WithTargets(context, (dobj) =>
                    {
                        traps[i].AttemptDisarm(context, dobj);
                    });
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            // Both the trap target and the disarmer are checked as fields, added after the base
            // results.
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("disarmer"));
            return results;
        }
    }
}
