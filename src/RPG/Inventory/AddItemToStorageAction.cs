/*
 * Moves items from a character into a storage object's StorageInteraction. DoAction resolves the
 * first character and the first storage object, then waits for the storage's interaction manager
 * to supply its StorageInteraction. It hands each target item to AddToStorage along with both
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.Inventory {
    [CATegory("Action/RPG/Inventory")]
    [CATDescription("Moves an item from target to storage.", new string[] {
        "target: The character who has the item to store.",
        "storage: The object with a StorageInteraction.",
        "item: The item to store.",
    })]
    public class AddItemToStorageAction : CATYieldAction {
        [Tooltip("The character who has the item to store.")]
        public CATarget target;
        [Tooltip("The object with a StorageInteraction.")]
        public CATarget storage;
        [Tooltip("The item to store.")]
        public CATarget item;

        protected override IEnumerator DoAction(CATContext context) {
            // Only the first resolved character and the first storage object are used; if either
            // is missing, nothing happens.
            var tgt = target.First(context);
            if(tgt == null) {
                yield break;
            }
            var sto = storage.First(context);
            if(sto == null) {
                yield break;
            }
            var iman = sto.GetComponent<EldeVia.RPG.Interactions.InteractionManager>();
            var dfrd = iman.GetInteraction<StorageInteraction>(context);
            // The interaction lookup is deferred, so the coroutine waits here before it reads
            // dfrd.result.
            yield return(dfrd);

            // A storage object without a StorageInteraction ends the action.
            if(dfrd.result == null) { yield break; }

            var mi = dfrd.result as StorageInteraction;
            item.WithTargets(context, (GameObject obj) => {
                // Item targets without an InventoryItem are skipped, and the rest are stored one
                // by one.
                var itm = obj.GetComponent<InventoryItem>();
                if(itm == null) {
                    return;
                }
                mi.AddToStorage(context, itm, tgt, sto);
            });
        }
        
        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("target"));
            res.AddRange(ValidateField("storage"));
            res.AddRange(ValidateField("item"));
            return(res);
        }
    }
}
