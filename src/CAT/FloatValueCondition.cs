/*
 * Compares a float resolved from the context against another and, on a pass, passes the objects
 * behind the target value on as new targets. DoCheck subtracts comparison from target once and
 * tests the sign or size of that difference for the chosen ComparisonType. It returns false as
 * soon as a test fails. Validate checks all three value fields, even though range is read only for
 * InRange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Condition/Values")]
    [CATDescription(
        "Evaluates two floats and runs if the comparison type is met.",
        "targetValue: The target float to compare.",
        "comparisonType: The type of comparison to make.",
        "comparisonValue: The float value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
        )]
    public class FloatValueCondition : CATCondition
    {
        [Tooltip("The target float to compare.")]
        [FormerlySerializedAs("target")]
        public FloatValue targetValue = new FloatValue(CATargetType.Owner);

        // Comparison type
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        // Should we compare this float to anything?
        [Tooltip("The value the target should be compared against.")]
        [FormerlySerializedAs("comparison")]
        public FloatValue comparisonValue;

        // This value determines a range of allowable value deviation.
        // E.G. target of 0.9975 < comparison < 0.9985 and range = 0.001
        [Tooltip("The value the target should be compared against.")]
        public FloatValue range;

        public FloatValueCondition()
        {
        }

        // Descide if this condition passes. Supports all comparison types.
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            float fTarget = targetValue.GetValue(context);
            float comparison = comparisonValue.GetValue(context);

            // All comparisons work on this one difference, where positive means the target is
            // larger: 3.5 - 2 = 1.5 passes GreaterThan and fails LessThanOrEqualTo.
            float diff = fTarget - comparison;

            // Any comparisonType value without a case below falls through and passes.
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    // Equality is exact with no tolerance; InRange gives an approximate match.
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
                    // The bound is exclusive: target 1.0, comparison 0.9995 and range 0.001 give
                    // |diff| of about 0.0005, which passes, while a diff of 0.001 or more fails.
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

            // Only reached on a pass. If targetValue reads from a reference target, those objects
            // are appended to the shared newTargets list; otherwise the list is left as is.
            if(targetValue.referenceTarget.type != CATargetType.None)
            {
                newTargets.AddRange(targetValue.referenceTarget.GetTargets(context));
            }

            return Deferred.Succeed(true);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("targetValue"));
            errors.AddRange(ValidateField("comparisonValue"));
            errors.AddRange(ValidateField("range"));
            return errors;
        }
    }
}
