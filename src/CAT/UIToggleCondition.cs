/*
 * Passes when a UI Toggle found on the target objects is in the wanted on or off state. DoCheck
 * resolves the wanted state and looks up a Toggle through the target's WithTargets callback. It
 * fails the Deferred when no Toggle is found and otherwise compares isOn. Validate warns when the
 * target type is None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Condition/UI")]
    [CATDescription(
            "UI Condition for a toggle.",
            "target: The object where the Toggle component can be found.",
            "value: What the toggle value should be for the condition to succeed."
            )]
    public class UIToggleCondition : CATCondition
    {
        [Tooltip("The object where the Toggle component can be found.")]
        public CATarget target;
        [Tooltip("What the toggle value should be for the condition to succeed.")]
        public BoolValue value;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            bool wantedOn = value.GetValue(context);
            Toggle toggle = null;

            // Each callback call overwrites toggle, so with several targets only the last object's
            // lookup counts, even when that object has no Toggle.
            target.WithTargets(context, delegate (GameObject obj)
            {
                toggle = obj.GetComponent<Toggle>();
            });

            if (toggle == null)
            {
                // This is a failed Deferred, not a false result; a parent ConditionList counts it
                // as a non-success.
                return Deferred.Fail(new Exception("No toggle found in targets."));
            }

            return Deferred.Succeed(toggle.isOn == wantedOn);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("target", target));
            errors.AddRange(ValidateField("value", value));

            if(target.type == CATargetType.None)
            {
                errors.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this condition to have no effect."));
            }


            return errors;
        }
    }
}
