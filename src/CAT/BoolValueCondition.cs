/*
 * Passes or fails purely on a bool resolved from the context, which is read from the Owner target
 * unless set otherwise, and checks that field in Validate.
 */
using System.Collections.Generic;

using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Condition/Values")]
    [CATDescription(
        "Checks a bool value.",
        "targetValue: The bool value to be checked."
        )]
    public class BoolValueCondition : CATCondition
    {
        [Tooltip("The bool targetValue to be checked.")]
        public BoolValue targetValue = new BoolValue(CATargetType.Owner);

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // No comparison is made and newTargets is left untouched; the resolved bool itself is
            // the condition's result.
            return Deferred.Succeed(targetValue.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("targetValue"));

            return errors;
        }
    }
}
