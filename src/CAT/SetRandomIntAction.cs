/*
 * Sets an integer target to a random number from Unity's Random, with the minimum included and the
 * maximum excluded. Run saves the target's previous value and, when revertOnStop is set, the
 * context, keeping the action running until Stop writes that value back; otherwise Run stops the
 * action at once. Validation checks literal bounds and requires the target to be a reference.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Random")]
    [CATDescription(
        "Generates a random int and sets it to the targeted value.",
        "target: The value to set the random int to.",
        "minValue: The smallest int that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.",
        "maxValue: The largest int that the random number should be. This number is exclusive, meaning only numbers less than the value will be generated.",
        "revertOnStop: Saves the target value and resets it to the target if the Action stops."
    )]
    public class SetRandomIntAction : CATAction
    {
        [FormerlySerializedAs("target")]
        [Tooltip("The value to set the random int to.")]
        public IntegerValue targetValue = new IntegerValue(CATargetType.Owner);
        [Tooltip("The smallest int that the random number should be. This number is inclusive, meaning only numbers equal to or greater than the value will be generated.")]
        public IntegerValue minValue;
        [Tooltip("The largest int that the random number should be. This number is exclusive, meaning only numbers less than the value will be generated.")]
        public IntegerValue maxValue = new IntegerValue(10);
        [Tooltip("Saves the target value and resets it to the target if the Action stops.")]
        public bool revertOnStop = false;

        private CATContext originalContext;
        /// <summary>
        /// Previous target value; Stop writes it back only when revertOnStop is set.
        /// </summary>
        private int originalValue;

        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // A repeated Run while running only calls the base, so no new number is drawn and the
            // saved original stays intact.
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            originalValue = targetValue.GetValue(context);

            // The integer Range excludes its maximum, so min 0 and max 10 gives 0 to 9. When the
            // bounds are equal, Unity returns the minimum.
            int randomInt = UnityEngine.Random.Range(minValue.GetValue(context), maxValue.GetValue(context));
            targetValue.SetValue(context, randomInt);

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

            // Restores into the context saved by Run, because Stop receives no context of its own.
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

            // Bounds one apart leave only one possible result: min 4 and max 5 always give 4, so
            // both fields get a warning.
            if (!maxValue.IsReference && !minValue.IsReference && maxValue.value - 1 == minValue.value)
            {
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(maxValue),
                    "This will generate the number " + minValue.value + " as minValue is inclusive and maxValue is exclusive."
                ));
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(minValue),
                    "This will generate the number " + minValue.value + " as minValue is inclusive and maxValue is exclusive."
                ));
            }
            else if (!maxValue.IsReference && !minValue.IsReference && maxValue.value <= minValue.value)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(maxValue),
                    "maxValue cannot be less than or equal to minValue."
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
