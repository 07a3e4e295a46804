/*
 * Focuses or unfocuses the Input Field on each target. When revertOnStop is set, the action stays
 * running so Stop can restore each field's earlier focus. Run records each field's focus state in
 * a map before changing it, and Stop replays that map and then drops it. Without revertOnStop the
 * action is instant and stops itself at the end of Run.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Focuses a Input Field component.",

        "target: The object where the Input Field component can be found.",
        "focus: Whether to focus or defocus the component.",
        "revertOnStop: If true, the original value will be restored when the action is stopped.")]
    public class FocusInputFieldAction : CATAction
    {
        [Tooltip("The object where the Input Field component can be found.")]
        public CATarget target;

        [Tooltip("Whether to focus or defocus the component.")]
        public BoolValue focus;

        [Tooltip("If true, the original value will be restored when the action is stopped.")]
        public bool revertOnStop;

        /// <summary>
        /// Per-run map from each field to whether it was focused before Run changed it; it is
        /// filled only when revertOnStop is set and is set to null by Stop.
        /// </summary>
        private Dictionary<InputField, bool> originalValues;

        /// <summary>
        /// Continuous and instant are opposites, both decided by revertOnStop, so the action waits
        /// for Stop only when there is something to restore.
        /// </summary>
        public override bool IsContinuous
        {
            get
            {
                return revertOnStop;
            }
        }

        public override bool IsInstant
        {
            get
            {
                return !revertOnStop;
            }
        }

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);

            originalValues = new Dictionary<InputField, bool>();

            target.WithTargets(context, (obj) =>
            {
                InputField field = obj.GetComponent<InputField>();

                if (field == null)
                {
                    return;
                }

                // The state is read before the change, so a field that was unfocused and gets
                // focused here is deactivated again on Stop.
                if (revertOnStop)
                {
                    originalValues[field] = field.isFocused;
                }

                if (focus.GetValue(context))
                {
                    // Focusing both selects the field and activates it for input, while unfocusing
                    // only deactivates it.
                    field.Select();
                    field.ActivateInputField();
                }
                else
                {
                    field.DeactivateInputField();
                }
            });

            // Instant mode ends here, with revertOnStop false, so Stop skips its restore branch.
            if (!IsContinuous)
            {
                Stop();
            }

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }

            if (revertOnStop)
            {
                foreach (InputField field in originalValues.Keys)
                {
                    if (originalValues[field])
                    {
                        field.Select();
                        field.ActivateInputField();
                    }
                    else
                    {
                        field.DeactivateInputField();
                    }
                }
            }

            originalValues = null;
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("focus"));

            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
            }

            return results;
        }
    }
}
