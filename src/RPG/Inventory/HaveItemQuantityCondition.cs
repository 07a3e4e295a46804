/*
 * Works out how much of an item each target's InventoryManager holds, compares that amount to a
 * quantity using the chosen comparison and range, and judges how many targets pass. The check is
 * synchronous and returns a settled deferred.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    [CATegory("Condition/RPG/Inventory")]
    [CATDescription( "Check if the target has a quantity of an item.", "target: The target to check for the item.",
        "itemName: The name of the item to check for.", "quantity: The quantity of the item to check for.", "comparison: The comparison to use in the chcek.", "range: For ranged comparison, this specifies the range."
        ,"evaluationRequirement: How many checks must pass to succeed.")]
    public class HaveItemQuantityCondition : CATCondition
    {
        [Tooltip("The target to check for the item.")]
        public CATarget target;
        [Tooltip("The name of the item to check for.")]
        public StringValue itemName;
        [Tooltip("The quantity of the item to check for.")]
        public IntegerValue quantity;
        [Tooltip("The comparison to use in the chcek.")]
        public ComparisonType comparison;
        [Tooltip("For ranged comparison, this specifies the range.")]
        public IntegerValue range;
        [Tooltip("How many checks must pass to succeed.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var success = 0;
            var count = 0;
            target.WithTargets(context, obj =>
            {
                var im = obj.GetComponent<InventoryManager>();
                // Targets lacking an InventoryManager count neither as checked nor as passed.
                if (im == null) return;
                count++;
                var itname = itemName.GetValue(context);
                int amt = 0;
                // A named item uses the manager's own count lookup. An empty or null name instead
                // totals the count of every item, so stacks of 3 and 4 give 7.
                if (!string.IsNullOrEmpty(itname))
                {
                    amt = im.GetItemCount(itname);
                }
                else
                {
                    var items = im.Items;
                    for (int i = 0; i < items.Count; i++)
                    {
                        amt += items[i].count;
                    }
                }
                // Range is passed on every call; ComparisonUtilities decides whether the chosen
                // comparison type uses it.
                if (ComparisonUtilities.Compare(comparison, amt, quantity.GetValue(context), range.GetValue(context))) success++;
            });
            return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, success, count));
        }
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("itemName"));
            results.AddRange(ValidateField("quantity"));
            results.AddRange(ValidateField("range"));
            return results;
        }
    }
}
