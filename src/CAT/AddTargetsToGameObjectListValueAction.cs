/*
 * Appends the objects picked by a target to a GameObject list held in a value, either all at once
 * or, when ensureUnique is true, skipping any object the list already holds. The list is changed
 * in place, so every holder of that list sees the additions. Validation warns when the target
 * picks nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Adds a value to a list.",
        "target: The value to add to the list.",
        "valueList: The list to add to.")]
    [CATegory("Action/Values/Lists")]
    public class AddTargetsToGameObjectListValueAction : CATInstantAction
    {
        public CATarget target;
        public GameObjectListValue valueList;
        public BoolValue ensureUnique;

        protected override void DoAction(CATContext context)
        {
            // A list that was never set is logged against this GameObject, and the action ends
            // without adding anything.
            List<GameObject> list = valueList.GetValue(context);
            if (list == null)
            {
                Debug.LogError("List was not initialized!", gameObject);
                return;
            }
            if (ensureUnique.GetValue(context))
            {
                // Unique mode checks each target with Contains before adding it, so duplicates
                // among the targets are dropped too; e.g. targets A, A, B added to [A] leave [A,
                // B].
                List<GameObject> structure = valueList.GetValue(context);
                target.WithTargets(context, obj =>
                {
                    if (structure.Contains(obj))
                    {
                        return;
                    }
                    structure.Add(obj);
                });
            }
            else
            {
                list.AddRange(target.GetTargets(context));
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            // The null test lets validation finish on an unassigned target, leaving the field
            // check above to report it.
            if (target != null && target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this,"target","No target is specified, so nothing will happen."));
            }
            return results;
        }
    }
}
