/*
 * Compares one ScriptableObject resolved from the context with a second one from compareTo,
 * supporting only Equal, NotEqual and IsNull. Unlike the GameObject value condition it never adds
 * to newTargets. In, NotIn and any other comparison value fall through to false.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Condition/Values")]
    [CATDescription(
        "True if the target value fulfils the comparison type of the comparison value.",
        "target: The target ScriptableObject to compare.",
        "comparison: The type of comparison to make.",
        "compareTo: The value the target should be compared against."
        )]
    public class ScriptableObjectValueCondition : CATCondition
    {
        [Tooltip("The target ScriptableObject to compare.")]
        public ScriptableObjectValue target = new ScriptableObjectValue(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public ObjectComparisonType comparison;

        [Tooltip("The value the target should be compared against.")]
        public ScriptableObjectValue compareTo;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            ScriptableObject targetObject = target.GetValue(context);
            // Resolved even for IsNull, where it is not used.
            ScriptableObject comparisonTarget = compareTo.GetValue(context);

            switch (comparison)
            {
                case ObjectComparisonType.Equal:
                    // Uses the Unity object equality operator, so two references to the same asset
                    // match, and Equal passes when both values are null.
                    if (comparisonTarget == targetObject)
                    {
                        return Deferred.Succeed(true);
                    }
                    return Deferred.Succeed(false);
                case ObjectComparisonType.IsNull:
                    if (targetObject == null)
                    {
                        return Deferred.Succeed(true);
                    }
                    return Deferred.Succeed(false);
                case ObjectComparisonType.NotEqual:
                    if (comparisonTarget != targetObject)
                    {
                        return Deferred.Succeed(true);
                    }
                    return Deferred.Succeed(false);
            }

            // Reached only for comparison values without a case above, such as In and NotIn.
            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("target"));
            errors.AddRange(ValidateField("compareTo"));
            return errors;
        }
    }
}
