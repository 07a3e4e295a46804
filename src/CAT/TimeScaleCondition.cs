/*
 * Compares Unity's global Time.timeScale with a float from the context, using the same
 * difference-based tests as the float value condition. DoCheck computes timeScale minus comparison
 * and returns false at the first failed test; it adds nothing to newTargets. Validate checks only
 * comparison and range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Condition/Utility")]
    [CATDescription(
        "Evaluates a float value and Time.timeScale",
        "comparisonType: The type of comparison to make.",
        "comparison: The float value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
        )]
    public class TimeScaleCondition : CATCondition
    {
        // Comparison type
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        // Should we compare this float to anything?
        [Tooltip("The value the target should be compared against.")]
        public FloatValue comparison;

        // This value determines a range of allowable value deviation.
        // E.G. target of 0.9975 < comparison < 0.9985 and range = 0.001
        [Tooltip("The value the target should be compared against.")]
        public FloatValue range;

        public TimeScaleCondition()
        {
        }

        // Descide if this condition passes. Supports all comparison types.
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // Read live on each check, so the result follows any change to the time scale between
            // checks; with timeScale 0, LessThan against 0.5 passes.
            float targetValue = Time.timeScale;
            float comparisonValue = comparison.GetValue(context);

            float diff = targetValue - comparisonValue;

            // A comparisonType without a case here passes untested.
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    // Exact float equality: a timeScale of 0.9999 fails Equal against 1.
                    if (diff != 0.0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.GreaterThan:
                    if (diff <= 0.0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.GreaterThanOrEqualTo:
                    if (diff < 0.0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.InRange:
                    // Exclusive bound: timeScale 1.0, comparison 0.998 and range 0.001 give |diff|
                    // 0.002, which is at least the range, so the check fails.
                    if (Math.Abs(diff) >= range.GetValue(context))
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.LessThan:
                    if (diff >= 0.0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.LessThanOrEqualTo:
                    if (diff > 0.0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.NotEqual:
                    if (diff == 0.0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
            }

            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("comparison"));
            errors.AddRange(ValidateField("range"));
            return errors;
        }
    }
}
