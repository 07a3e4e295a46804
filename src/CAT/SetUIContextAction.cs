/*
 * Gives every Data Bind on the target objects one new context derived from the current one. The
 * new context uses the first newOwner target as its owner and all newTargets as its targets.
 * Objects without a Data Bind are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Set the context for a UI element (and its children).",

        "target: The UI element(s) to set the context on.",
        "newOwner: The new owner for the context.",
        "newTargets: The new targets for the context."
        )]
    public class SetUIContextAction : CATInstantAction
    {
        [Tooltip("The UI element(s) to set the context on.")]
        public CATarget target;

        [Tooltip("The new owner for the context.")]
        public CATarget newOwner;

        [Tooltip("The new targets for the context.")]
        public CATarget newTargets;

        protected override void DoAction(CATContext context)
        {
            // The context is built once before the targets are visited, so every Data Bind
            // receives the same instance.
            CATContext newContext = new CATContext(context, newOwner.First(context), newTargets.GetTargets(context));

            target.WithTargets(context, (obj) =>
            {
                DataBindBase dataBind = obj.GetComponent<DataBindBase>();

                if (dataBind != null)
                {
                    dataBind.SetContext(newContext);
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("newOwner"));
            results.AddRange(ValidateField("newTargets"));

            if(target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Setting the target to None will make the action do nothing."));
            }

            // Unlike an empty target, which only makes the action do nothing, an empty owner is
            // reported as an error.
            if (newOwner.type == CATargetType.None)
            {
                results.Add(ValidationResult.Error(this, "newOwner", "Setting the newOwner to None will cause runtime errors."));
            }

            return results;
        }
    }
}
