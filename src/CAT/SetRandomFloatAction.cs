/*
 * Sets a float target to a random number between a minimum and a maximum, both inclusive, drawn
 * from Unity's Random. With revertOnStop off, the action finishes inside Run. With it on, the
 * action stays running and Stop writes back the value the target had before Run, using the context
 * that Run saved. Validation warns when the two literal bounds are equal, errors when the maximum
 * is below the minimum, and requires the target to be a reference.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Random")]
    [CATDescription(
        "Generates a random float and sets it to the targeted value.",
        "target: The value to set the random float to.",
        "minValue: The smallest float that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.",
        "maxValue: The largest float that the random number should be. This number is inclusive, meaning only numbers less than or equal to the value will be generated.",
        "revertOnStop: Saves the target value and resets it to the target if the Action stops."
    )]
    public class SetRandomFloatAction : CATAction
    {
        /// <summary>
        /// FormerlySerializedAs keeps data saved under the old field name "target".
        /// </summary>
        [FormerlySerializedAs("target")]
        [Tooltip("The value to set the random float to.")]
        public FloatValue targetValue = new FloatValue(CATargetType.Owner);
        [Tooltip("The smallest float that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.")]
        public FloatValue minValue;
        [Tooltip("The largest float that the random number should be. This number is inclusive, meaning only numbers less than or equal to the value will be generated.")]
        public FloatValue maxValue = new FloatValue(1f);
        [Tooltip("Saves the target value and resets it to the target if the Action stops.")]
        public bool revertOnStop = false;

        /// <summary>
        /// Context of the run being reverted; Stop uses it to write the original value back to the
        /// same target, then clears it.
        /// </summary>
        private CATContext originalContext;
        private float originalValue;

        /// <summary>
        /// revertOnStop decides the lifetime: off makes the action instant, on keeps it running
        /// until Stop is called.
        /// </summary>
        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // A second Run while already running only goes to the base, so the saved original and
            // the random value are not replaced.
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            // Captured before the new value is written; Stop restores it only when revertOnStop is
            // set.
            originalValue = targetValue.GetValue(context);

            // The float Range includes both ends, so min 2 and max 5 can give 2, 5 or any float
            // between them.
            float randomFloat = UnityEngine.Random.Range(minValue.GetValue(context), maxValue.GetValue(context));
            targetValue.SetValue(context, randomFloat);

            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return deferredFromBase;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField("targetValue"));
            errorsFromBase.AddRange(ValidateField(nameof(minValue)));
            errorsFromBase.AddRange(ValidateField(nameof(maxValue)));

            // Only literal bounds are compared, because referenced ones are known only at run
            // time. Equal bounds, such as 3 and 3, put a warning on both fields because the result
            // is always 3.
            if (!maxValue.IsReference && !minValue.IsReference && maxValue.value == minValue.value)
            {
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(maxValue),
                    "This will generate the number " + maxValue.value + " as minValue is inclusive and maxValue is inclusive."
                ));
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(minValue),
                    "This will generate the number " + maxValue.value + " as minValue is inclusive and maxValue is inclusive."
                ));
            }
            else if (!maxValue.IsReference && !minValue.IsReference && maxValue.value < minValue.value)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(maxValue),
                    "maxValue cannot be less than minValue."
                ));
            }

            if (!targetValue.IsReference)
            {
                errorsFromBase.Add(ValidationResult.Error(this, "targetValue",
                    "Target must be a reference or nothing will happen."
                ));
            }

            return errorsFromBase;
        }
    }
}
