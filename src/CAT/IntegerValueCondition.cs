/*
 * Compares an integer resolved from the context with another and, on a pass, adds the objects
 * behind the target value to newTargets. DoCheck computes target minus comparison once, and each
 * ComparisonType tests the sign or size of that difference. It returns false at the first failed
 * test and true otherwise. Validate checks targetValue, comparisonValue and range, though range
 * matters only to InRange.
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
        "Evaluates two integers and runs if the comparison type is met.",
        "targetValue: The targeted integer to compare.",
        "comparisonType: How you want to compare the integers.",
        "comparisonValue: The integer value the target should be compared against.",
        "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value."
        )]
    public class IntegerValueCondition : CATCondition
    {
        [Tooltip("The targeted integer to compare.")]
        [FormerlySerializedAs("target")]
        public IntegerValue targetValue = new IntegerValue(CATargetType.Owner);

        // Comparison type
        [Tooltip("How you want to compare the strings.")]
        public ComparisonType comparisonType;

        // Should we compare this value to anything?
        [Tooltip("The string that will be compared against.")]
        [FormerlySerializedAs("comparison")]
        public IntegerValue comparisonValue;

        // This integer determines a range of allowable integer deviation.
        // E.G. target of 8 < comparison < 12 and range = 2
        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public IntegerValue range;

        public IntegerValueCondition() : base()
        {
            
        }

        // Descide if this condition passes. Supports all comparison types.
        //-----------------------------------------------------------------------
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            int intTarget = targetValue.GetValue(context);
            int comparison = comparisonValue.GetValue(context);

            // Example: target 10 and comparison 7 give diff 3, which passes GreaterThan,
            // GreaterThanOrEqualTo and NotEqual and fails Equal, LessThan and LessThanOrEqualTo;
            // InRange depends on range.
            int diff = intTarget - comparison;

            // A comparisonType without a case here skips all tests and passes.
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    if (diff != 0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.GreaterThan:
                    // Strict comparison: a diff of 0 fails GreaterThan.
                    if (diff <= 0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.GreaterThanOrEqualTo:
                    if (diff < 0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.InRange:
                    // The range is exclusive: target 10, comparison 12 and range 2 give |diff|
                    // equal to 2, so the check fails, while a range of 3 would pass.
                    if (Math.Abs(diff) >= range.GetValue(context))
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.LessThan:
                    if (diff >= 0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.LessThanOrEqualTo:
                    if (diff > 0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
                case ComparisonType.NotEqual:
                    if (diff == 0)
                    {
                        return Deferred.Succeed(false);
                    }
                    break;
            }

            // Only on a pass: objects behind a non-None reference target of targetValue are
            // appended to newTargets; otherwise newTargets is unchanged.
            if (targetValue.referenceTarget.type != CATargetType.None)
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
