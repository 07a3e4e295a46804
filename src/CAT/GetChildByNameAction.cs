/*
 * Finds a child of the first targeted GameObject by name and stores that child in a referenced
 * value. If any piece is missing (no target, an empty name or no matching child), the action ends
 * quietly and leaves storeIn unchanged. Validation flags the same gaps before the action runs: a
 * None target, an empty literal name and an unnamed storage reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Searches a targeted GameObject's immediate children for a GameObject with a specified name, and stores the result in a ValueHolder",
        "target: The GameObject whose children to search",
        "childName: The name of the child object for which to search",
        "storeIn: Where to place the result")]
    [CATegory("Action/Values")]
    public class GetChildByNameAction : CATInstantAction
    {
        public CATarget target;
        public StringValue childName;
        public ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            // Only the first target is searched; any further targets are ignored.
            GameObject targetedObject = target.First(context);
            if (targetedObject == null)
            {
                return;
            }
            string search = childName.GetValue(context);
            if(string.IsNullOrEmpty(search))
            {
                return;
            }
            // Transform.Find matches immediate children by name, and a name that contains slashes
            // is followed as a path down to deeper descendants.
            Transform childTransform = targetedObject.transform.Find(search);
            if (childTransform == null)
            {
                return;
            }
            storeIn.SetValue(context, childTransform.gameObject);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("childName"));
            results.AddRange(ValidateField("storeIn"));
            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "Must target an object to search its children."));
            }
            // A referenced name is only known at run time, so the empty check applies only to a
            // literal value.
            if (!childName.IsReference && string.IsNullOrEmpty(childName.value))
            {
                results.Add(ValidationResult.Warning(this, "childName", "Must name a child GameObject to search for."));
            }
            if (string.IsNullOrEmpty(storeIn.referenceName))
            {
                results.Add(ValidationResult.Warning(this, "storeIn", "Must name the reference in which to store the search result."));
            }
            return results;
        }
    }
}
