/*
 * Compares two strings resolved from the context after optional lower-casing and trimming, passing
 * on sameness, difference or containment as comparisonType selects. Both strings get the same
 * normalisation, lower-case first and then trim, before the switch. No targets are added to
 * newTargets.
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
        "Evaluates two strings and runs if the comparison type is met.",
        "targetValue: The targeted string to compare.",
        "comparisonType: How you want to compare the strings.",
        "comparisonValue: The string that will be compared against.",
        "caseSensitive: Should the string comparison be case sensitive?",
        "trimWhiteSpace: Should whitespace be trimmed at the start and end?"
        )]
    public class StringValueCondition : CATCondition
    {
        [Tooltip("The targeted string to compare.")]
        [FormerlySerializedAs("target")]
        public StringValue targetValue = new StringValue(CATargetType.Owner);

        // Comparison type
        [Tooltip("How you want to compare the stirngs.")]
        public StringComparisonType comparisonType;

        // Should we compare this value to anything?
        [Tooltip("The string that will be compared against.")]
        [FormerlySerializedAs("comparison")]
        public StringValue comparisonValue;

        [Tooltip("Shoud the string comparison be case sensitive?")]
        public bool caseSensitive;

        [Tooltip("Should whitespace be trimmed at the start and end?")]
        public bool trimWhiteSpace = true;

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("targetValue"));
            errors.AddRange(ValidateField("comparisonValue"));
            return errors;
        }

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            string sTargetValue = targetValue.GetValue(context);
            string comparison = comparisonValue.GetValue(context);

            // Case folding uses ToLower with the current culture, so 'Apple' and 'APPLE' both
            // become 'apple' and Same passes.
            if (!caseSensitive)
            {
                sTargetValue = sTargetValue.ToLower();
                comparison = comparison.ToLower();
            }

            // On by default; only leading and trailing whitespace is removed, so ' a b ' becomes
            // 'a b'.
            if (trimWhiteSpace)
            {
                sTargetValue = sTargetValue.Trim();
                comparison = comparison.Trim();
            }

            switch (comparisonType)
            {
                case StringComparisonType.Same:
                    return Deferred.Succeed(sTargetValue == comparison);
                case StringComparisonType.Different:
                    return Deferred.Succeed(sTargetValue != comparison);
                case StringComparisonType.Contains:
                    // Asks whether the target includes the comparison string, not the reverse:
                    // target 'hello world' contains 'world', but target 'world' does not contain
                    // 'hello world'.
                    return Deferred.Succeed(sTargetValue.Contains(comparison));
            }

            // A comparisonType without a case above ends in a failed Deferred rather than a false
            // result.
            return Deferred.Fail(false);
        }
    }
}
