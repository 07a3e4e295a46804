/*
 * Writes a boolean taken from a source, negated if asked, into a target value, and can restore the
 * target's earlier value when the action stops. With revertOnStop off, the action is instant and
 * stops itself right after writing. With revertOnStop on, the action is continuous: it keeps the
 * earlier value and the context until Stop writes that value back. Validation warns when the
 * target is a literal, because only a reference can be written to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Modifies a Bool to toggle it's value.",
        "sourceValue: The source Bool to modify. The source will not actually be modified unless the source is also the target.",
        "negate: Should the source be set to it's opposite value?",
        "targetValue: Where to set the result of the modification.",
        "revertOnStop: When this Action stops, should the previous value be reset to the target?")]
    [CATegory("Action/Values")]
    public class ModifyBoolValueAction : CATAction
    {
        [Tooltip("The source Bool to modify. The source will not actually be modified unless the source is also the target.")]
        [FormerlySerializedAs("source")]
        public BoolValue sourceValue;

        [Tooltip("Should the source be set to it's opposite value?")]
        public BoolValue negate;

        [FormerlySerializedAs("target")]
        [Tooltip("Where to set the result of the modification.")]
        public BoolValue targetValue;

        [Tooltip("When this Action stops, should the previous value be reset to the target?")]
        public bool revertOnStop;

        /// <summary>
        /// The target's value captured at the start of a run; Stop writes it back only when
        /// revertOnStop is set.
        /// </summary>
        private bool originalValue;
        /// <summary>
        /// The context of the current run, kept so Stop restores the value in the same scope; it is
        /// cleared after restoring.
        /// </summary>
        private CATContext originalContext;

        /// <summary>
        /// Instant and continuous are always opposites, and revertOnStop alone decides which one
        /// applies.
        /// </summary>
        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant    { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //Don't run if this action is already running.
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);

            // The value is captured before writing, so when the source is also the target, the
            // restore returns the value from before the toggle; e.g. true negated writes false,
            // and Stop writes true back.
            originalValue = targetValue.GetValue(context);

            bool og = sourceValue.GetValue(context);
            if (negate.GetValue(context))
            {
                og = !og;
            }
            targetValue.SetValue(context, og);

            if (!revertOnStop)
            {
                // Stopping at once means the instant form never stays running, and its Stop has
                // nothing to undo.
                Stop();
            }
            else
            {
                originalContext = context;
            }

            return deferred;
        }

        /// <summary>
        /// Stop this action.
        /// </summary>
        /// <returns>Return false if the action was already stopped. Return false if this action is always instant.</returns>
        public override bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }
            // Only the revert mode restores a value; the instant form stopped with nothing to put
            // back.
            if(revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        /// <summary>
        /// Check for fatal errors and warnings in this action.
        /// </summary>
        /// <returns>The outcome of the validation for this action.</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("sourceValue"));
            results.AddRange(ValidateField("negate"));
            results.AddRange(ValidateField("targetValue"));
            if (!targetValue.IsReference)
            {
                results.Add(ValidationResult.Warning(this, "targetValue", "Target must be a reference, nothing will happen."));
            }
            return results;
        }
    }
}
