/*
 * Two instant actions that drive the StateMachine component on each resolved target. One switches
 * the machine to a named state, and the other starts or stops it. Both look the component up on
 * each object, and the state change also passes the action's context along with the state name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/State Machine")]
    [CATDescription("Changes the current state of the targeted State Machine.",
        "target: State Machine to change the state of.",
        "stateName: Name of the state to change to.")]
    public class ChangeStateAction : CATInstantAction
    {
        [Tooltip("State Machine to change the state of.")]
        public CATarget target;
        [Tooltip("Name of the state to change to. You can drag a state in here.")]
        public StringValue stateName;

        /// <summary>
        /// The state name is read inside the per-target callback, so each ChangeState call gets the
        /// value resolved from the context at that moment.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (GameObject obj) => {
            StateMachine stateMachine = obj.GetComponent<StateMachine>();
                // Objects without a StateMachine are skipped silently.
                if (stateMachine != null)
                {
                    stateMachine.ChangeState(stateName.GetValue(context), context);
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            // Only a Named target with an empty name is flagged; other target types pass this
            // check.
            if (target.type == CATargetType.Named && string.IsNullOrEmpty(target.named))
            {
                results.Add(ValidationResult.Warning(this, "target", "Named target is empty!"));
            }
            // Warns when the stored state name is empty.
            if (string.IsNullOrEmpty(stateName.value))
            {
                results.Add(ValidationResult.Warning(this, "stateName", "State name is empty!"));
            }
            return results;
        }
    }

    [CATegory("Action/State Machine")]
    [CATDescription("Starts a targeted State Machine.",
        "target: The State Machines to start.",
        "enable: Whether to enable or disable the State Machine.")]
    public class EnableStateMachineAction : CATInstantAction
    {
        [Tooltip("The State Machines to start.")]
        public CATarget target;
        [Tooltip("Whether to enable or disable the State Machine.")]
        public BoolValue enable;

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }

            return results;
        }

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, (GameObject obj) =>
            {
                StateMachine stateMachine = obj.GetComponent<StateMachine>();
                if (stateMachine != null)
                {
                    // The enable flag is read for each target: true calls Run and false calls
                    // Stop.
                    if (enable.GetValue(context))
                    {
                        stateMachine.Run();
                    }
                    else
                    {
                        stateMachine.Stop();
                    }
                }
                else
                {
                    // Unlike ChangeStateAction, a missing StateMachine here is logged rather than
                    // skipped silently.
                    Debug.LogWarning(obj.name + " does not have a State Machine attatched to it.");
                }
            });
        }
    }
}
