using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Changes the state of a Switch.
    /// </summary>
    /// <param name="target">The Switch(es) to change the state of.</params>
    /// <param name="switchAction">What to do with the state.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Changes the state of a Switch.",
        "target: The Switch(es) to change the state of.",
        "switchAction: What to do with the state."
    )]
    public class FlipSwitchAction : CATYieldAction
    {
        [Tooltip("The Switch(es) to change the state of.")]
        public CATarget target;
        [Tooltip("What to do with the state.")]
        public SwitchActionType switchAction;

        /// <summary>
        /// Call the given function on all Switches in the target.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        /// <param name="call">The function to call on the gathered Switches.<param>
        private List<Deferred> CallOnSwitches(CATContext context, Func<SwitchBehavior, Deferred> call)
        {
            // One deferred is collected per running switch on each target or in its children.
            // Switches that are not running are not touched.
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, (obj) =>
            {
                SwitchBehavior[] switches = obj.GetComponentsInChildren<SwitchBehavior>();
                for (int i = 0; i < switches.Length; i++)
                {
                    if (switches[i].IsRunning)
                    {
                        dlist.Add(call(switches[i]));
                    }
                }
            });
            return dlist;
        }

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override IEnumerator DoAction(CATContext context)
        {
            // Yielding the gathered deferreds keeps this action from completing until the switch
            // operations it started have been gathered.
            yield return Deferred.GatherResults(CallOnSwitches(context, (sw) =>
            {
                // The same switchAction applies to every collected switch.
                switch (switchAction)
                {
                    case SwitchActionType.Off:
                        return sw.SwitchOff(context);
                    case SwitchActionType.On:
                        return sw.SwitchOn(context);
                    case SwitchActionType.Toggle:
                        return sw.Toggle(context);
                }
                return null;
            }));
        }

        /// <summary>
        /// Only target is validated, because switchAction is a plain enum field.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }
}
