/*
 * Counts how many targets with an InventoryManager report having the named item, and judges that
 * count with the evaluation requirement. The answer is known at once, so a settled deferred is
 * returned.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    [CATegory("Condition/RPG/Inventory")]
    [CATDescription( "Check if the target has an item.", "target: The target to check for the item.",
        "itemName: The name of the item to check for."
        ,"evaluationRequirement: How many checks must pass to succeed.")]
    public class HaveItemCondition : CATCondition
    {
        [Tooltip("The target to check for the item.")]
        public CATarget target;
        [Tooltip("The name of the item to check for.")]
        public StringValue itemName;
        [Tooltip("How many checks must pass to succeed.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var success = 0;
            var count = 0;
            // Targets without an InventoryManager add to neither total. For example, three
            // targets, one without a manager and one holding the item, give Evaluate(requirement,
            // 1, 2).
            target.WithTargets(context, obj =>
            {
                var im = obj.GetComponent<InventoryManager>();
                if (im == null) return;
                count++;
                if (im.HasItem(itemName.GetValue(context))) success++;
            });
            return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, success, count));
        }
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("itemName"));
            return results;
        }
    }
}
