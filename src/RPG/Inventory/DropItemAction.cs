/*
 * Drops chosen items out of each character's inventory into the world. For each target with an
 * InventoryManager, it resolves an optional parent transform. It then spawns a placed copy of
 * every listed item that belongs to that character, and removes that item from the inventory.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Inventory {
    [CATegory("Action/RPG/Inventory")]
    [CATDescription("Drops an item from target's inventory.", new string[] {
        "target: The character to drop the item from.",
        "item: The item to drop.",
        "position: The position to drop the item at.",
        "parent: The parent game object.",
        "orientation: The orientation of the item.",
    })]
    public class DropItemAction : CATInstantAction {
        [Tooltip("The character to drop the item from.")]
        public CATarget target;
        [Tooltip("The item to drop.")]
        public CATarget item;
        [Tooltip("The position to drop the item at.")]
        public CATargetPosition position;
        [Tooltip("The parent game object.")]
        public CATarget parent = new CATarget(CATargetType.None, null);
        [Tooltip("The orientation of the item.")]
        public Vector3Value orientation;

        protected override void DoAction(CATContext context) {
            target.WithTargets(context, (GameObject obj) => {
                var mgr = obj.GetComponent<InventoryManager>();
                if(mgr == null) {
                    return;
                }
                var pgo = parent.First(context);
                // If parent resolves no object, par stays null and the items spawn without a
                // parent.
                Transform par = null;
                if(pgo != null) {
                    par = pgo.transform;
                }
                // The item list is resolved once per character, and each character drops only
                // the items in its own inventory.
                item.WithTargets(context, (GameObject iobj) => {
                    var itm = iobj.GetComponent<InventoryItem>();
                    // An item belongs to this character when the nearest InventoryManager up its
                    // hierarchy is this character's manager; other items are left alone.
                    if(itm == null || itm.GetComponentInParent<InventoryManager>() != mgr) {
                        return;
                    }
                    // Every item goes to the same first position, and an orientation of (0, 90, 0)
                    // gives a rotation of 90 degrees about the Y axis. The placed copy is spawned
                    // before the item is removed from the inventory.
                    itm.SpawnPlacedItem(position.FirstPosition(context), Quaternion.Euler(orientation.GetValue(context)), par);
                    mgr.RemoveItem(itm);
                });
            });
        }
        
        public override List<ValidationResult> Validate() {
            var res = base.Validate();
            res.AddRange(ValidateField("target"));
            res.AddRange(ValidateField("item"));
            res.AddRange(ValidateField("position"));
            res.AddRange(ValidateField("parent"));
            res.AddRange(ValidateField("orientation"));
            return(res);
        }
    }
}
