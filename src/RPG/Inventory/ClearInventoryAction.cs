/*
 * Empties the inventory of each target that has an InventoryManager; targets without one are
 * skipped silently.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.Inventory {
    [CATegory("Action/RPG/Inventory")]
    [CATDescription("Clears the inventory of the target.", new string[] {
        "target: Character to clear the inventory of.",
    })]
    public class ClearInventoryAction : CATInstantAction {
        [Tooltip("Character to clear the inventory of.")]
        public CATarget target;

        // Each target is handled on its own, so a target without a manager does not stop the
        // others from being cleared.
        protected override void DoAction(CATContext context) {
            target.WithTargets(context, (GameObject obj) => {
                var mgr = obj.GetComponent<InventoryManager>();
                if(mgr == null) {
                    return;
                }
                mgr.RemoveAllItems();
            });
        }
        
        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("target"));
            return(res);
        }
    }
}
