/*
 * Passes when an active Toggle in a UI ToggleGroup on the target objects has the configured name.
 * DoCheck resolves the name and finds a ToggleGroup through WithTargets. It fails the Deferred
 * when no group is found, then scans the group's active toggles for an exact name match. Validate
 * warns about a None target and an empty toggle name.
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
            "UI Condition for a toggle group.",
            "target: The object where the Toggle Group component can be found.",
            "toggleName: The name of the Toggle that must be on for the condition to succeed."
            )]
    public class UIToggleGroupCondition : CATCondition
    {
        [Tooltip("The object where the Toggle Group component can be found.")]
        public CATarget target;
        [Tooltip("The name of the Toggle that must be on for the condition to succeed.")]
        public StringValue toggleName;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            string checkName = toggleName.GetValue(context);
            ToggleGroup group = null;

            // Each callback call replaces group, so with several targets the last object's lookup
            // decides.
            target.WithTargets(context, delegate (GameObject obj)
            {
                group = obj.GetComponent<ToggleGroup>();
            });

            if(group == null)
            {
                return Deferred.Fail(new Exception("No toggle group found in targets."));
            }

            // ActiveToggles yields only toggles that are on; matching uses the GameObject name and
            // is case-sensitive, so 'Easy' does not match 'easy'.
            foreach(Toggle toggle in group.ActiveToggles())
            {
                if(toggle.name == checkName)
                {
                    return Deferred.Succeed(true);
                }
            }

            // This is also the result when no toggle in the group is on.
            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errors = base.Validate();

            errors.AddRange(ValidateField("target", target));
            errors.AddRange(ValidateField("value", toggleName));

            if (target.type == CATargetType.None)
            {
                errors.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this condition to have no effect."));
            }

            if(string.IsNullOrEmpty(toggleName.value))
            {
                errors.Add(ValidationResult.Warning(this, "toggleName", "Toggle Name is not set, which will cause this condition to always fail."));
            }
            return errors;
        }
    }
}
