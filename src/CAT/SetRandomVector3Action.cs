/*
 * Sets a Vector3 target to a random vector whose x, y and z are drawn separately, each between the
 * matching components of the minimum and maximum vectors, with both ends included. Run saves the
 * previous vector and, when revertOnStop is set, the context, so Stop can write the previous
 * vector back; without revertOnStop, Run stops the action itself. Validation checks each axis of
 * the literal bounds on its own and requires the target to be a reference.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Random")]
    [CATDescription(
        "Generates a random Vector3 and sets it to the targeted value.",
        "target: The value to set the random Vector3 to.",
        "minValue: The smallest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers equal to or greater than the value will be generated.",
        "maxValue: The largest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers less than or equal to the value will be generated.",
        "revertOnStop: Saves the target value and resets it to the target if the Action stops."
    )]
    public class SetRandomVector3Action : CATAction
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the field name target load into targetValue.
        /// </summary>
        [FormerlySerializedAs("target")]
        [Tooltip("The value to set the random Vector3 to.")]
        public Vector3Value targetValue = new Vector3Value(CATargetType.Owner);
        [Tooltip("The smallest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers equal to or greater than the value will be generated.")]
        public Vector3Value minValue;
        [Tooltip("The largest floats for each axis that the random number should be. Each axis is inclusive, meaning only numbers less than or equal to the value will be generated.")]
        public Vector3Value maxValue = new Vector3Value(new Vector3(1, 1, 1));
        [Tooltip("Saves the target value and resets it to the target if the Action stops.")]
        public bool revertOnStop = false;

        private CATContext originalContext;
        /// <summary>
        /// Vector held before the last Run; Stop writes it back only when revertOnStop is set.
        /// </summary>
        private Vector3 originalValue;

        /// <summary>
        /// revertOnStop sets the lifetime: off makes the action instant, on keeps it running until
        /// Stop restores the target.
        /// </summary>
        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // While already running, Run goes only to the base, so no new vector is drawn and the
            // saved original is not overwritten.
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            originalValue = targetValue.GetValue(context);

            // Both bounds are resolved once, before the three draws, so all axes use the same
            // minimum and maximum vectors.
            Vector3 minVector = minValue.GetValue(context);
            Vector3 maxVector = maxValue.GetValue(context);

            // Each axis uses the float Range, which is inclusive at both ends: min (0, 0, 0) and
            // max (1, 2, 1) can give (0.3, 2, 1), with y at its maximum.
            Vector3 randomVector = new Vector3(
                UnityEngine.Random.Range(minVector.x, maxVector.x),
                UnityEngine.Random.Range(minVector.y, maxVector.y),
                UnityEngine.Random.Range(minVector.z, maxVector.z)
            );

            targetValue.SetValue(context, randomVector);

            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return deferredFromBase;
        }

        public override bool Stop()
        {
            // Stop on an action that is not running returns false and changes nothing.
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                // Uses the context saved by Run, because Stop receives none of its own.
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

            // Each axis has its own if/else-if, so one vector can raise warnings on one axis and
            // errors on another: min (0, 2, 3) and max (1, 2, 1) give a y warning and a z error,
            // while x passes.
            if (!maxValue.IsReference && !minValue.IsReference && maxValue.value.x == minValue.value.x)
            {
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(maxValue),
                    "This will generate the number " + maxValue.value + " for the X-Axis as minValue is inclusive and maxValue is inclusive."
                ));
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(minValue),
                    "This will generate the number " + maxValue.value + " for the X-Axis as minValue is inclusive and maxValue is inclusive."
                ));
            }
            else if (!maxValue.IsReference && !minValue.IsReference && maxValue.value.x < minValue.value.x)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(maxValue),
                    "The X-Axis maxValue cannot be less than the X-Axis minValue"
                ));
            }
            // Equal bounds on an axis pin that axis to one value; the warning text includes the
            // whole maximum vector.
            if (!maxValue.IsReference && !minValue.IsReference && maxValue.value.y == minValue.value.y)
            {
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(maxValue),
                    "This will generate the number " + maxValue.value + " for the Y-Axis as minValue is inclusive and maxValue is inclusive."
                ));
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(minValue),
                    "This will generate the number " + maxValue.value + " for the Y-Axis as minValue is inclusive and maxValue is inclusive."
                ));
            }
            else if (!maxValue.IsReference && !minValue.IsReference && maxValue.value.y < minValue.value.y)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(maxValue),
                    "The Y-Axis maxValue cannot be less than the Y-Axis minValue"
                ));
            }
            // The z check mirrors x and y; a z maximum below its minimum is an error on maxValue
            // only.
            if (!maxValue.IsReference && !minValue.IsReference && maxValue.value.z == minValue.value.z)
            {
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(maxValue),
                    "This will generate the number " + maxValue.value + " for the Z-Axis as minValue is inclusive and maxValue is inclusive."
                ));
                errorsFromBase.Add(ValidationResult.Warning(this, nameof(minValue),
                    "This will generate the number " + maxValue.value + " for the Z-Axis as minValue is inclusive and maxValue is inclusive."
                ));
            }
            else if (!maxValue.IsReference && !minValue.IsReference && maxValue.value.z < minValue.value.z)
            {
                errorsFromBase.Add(ValidationResult.Error(this, nameof(maxValue),
                    "The Z-Axis maxValue cannot be less than the Z-Axis minValue"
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
