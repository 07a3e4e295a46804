/*
 * Equips one item into a chosen slot on each target character that has an InventoryManager.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.Inventory {
    [CATegory("Action/RPG/Inventory")]
    [CATDescription("Places an item in an equip slot.", new string[] {
        "target: The Character to place the item on.",
        "item: The item to equip.",
        "slot: The slot to equip the item in.",
    })]
    public class EquipItemAction : CATInstantAction {
        [Tooltip("The Character to place the item on.")]
        public CATarget target;
        [Tooltip("The item to equip.")]
        public CATarget item;
        [Tooltip("The slot to equip the item in.")]
        public EquipSlotValue slot;

        // Each target is checked on its own, and one without a manager is skipped without stopping
        // the rest.
        protected override void DoAction(CATContext context) {
            target.WithTargets(context, (GameObject obj) => {
                var mgr = obj.GetComponent<InventoryManager>();
                if(mgr == null) {
                    return;
                }
                // Only the first resolved item is used, so with several targets that same item
                // goes to Equip for each of them in turn. A missing item, or one without an
                // InventoryItem, skips that target.
                var iobj = item.First(context);
                if(iobj == null) {
                    return;
                }
                var itm = iobj.GetComponent<InventoryItem>();
                if(itm == null) {
                    return;
                }
                // The slot is read from the context again for each target.
                mgr.Equip(itm, slot.GetValue(context));
            });
        }
        
        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("target"));
            res.AddRange(ValidateField("item"));
            res.AddRange(ValidateField("slot"));
            return(res);
        }
    }
}
