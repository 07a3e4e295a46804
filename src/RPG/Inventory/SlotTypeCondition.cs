/*
 * Tests whether targets carrying an EquipSlot have the given slot type, and judges the match count
 * with the evaluation requirement.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    [CATegory("Condition/RPG/Inventory")]
    [CATDescription( "Checks if a slot is of a certain type.", "slot: The slot to check.",
        "type: The type to check for."
        ,"evaluationRequirement: How many slot(s) must match to succeed.")]
    public class SlotTypeCondition : CATCondition
    {
        [Tooltip("The slot to check.")]
        public CATarget slot;
        [Tooltip("The type to check for.")]
        public EquipSlotType type;
        [Tooltip("How many slot(s) must match to succeed.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            var match = 0;
            var count = 0;
            slot.WithTargets(context, obj =>
            {
                var es = obj.GetComponent<EquipSlot>();
                // Objects without an EquipSlot are ignored rather than counted as failures.
                if (es == null) return;
                count++;
                if (es.slotType == type) match++;
                // Every EquipSlot target is appended to newTargets, whether it matches or not.
                newTargets.Add(obj);
            });
                return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, match, count));
        }
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("slot"));
            return results;
        }
    }
}
