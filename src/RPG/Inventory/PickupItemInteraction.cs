/*
 * Moves placed items into a character's inventory as a CAT interaction. CanInteract asks every
 * targeted PlacedItem whether the first interactor can pick it up and adds the base check,
 * allowing the interaction only when all gathered results are true. Interact adds each placed
 * item, with its count, to the interactor's InventoryManager in the named slot. Once the add
 * yields an InventoryItem, it applies the pickup's attachments, signals the pickup and, if
 * destroyOnPickup is set, destroys the pickup object.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using System;
using UnityEngine;
using UnityEngine.UI;
using Collections = System.Collections.Generic;
using System.Linq;

namespace EldeVia.RPG.Inventory 
{
    [CATegory("RPG/Inventory", 0, 0, null)]
    public class PickupItemInteraction : Interaction
    {
        [Tooltip("The Pickup Item to target.")]
        public CATarget target;
        [Tooltip("The Character interacting with the Pickup Item")]
        public CATarget interactor = new CATarget(CATargetType.Player);

        [Tooltip("If set, the pickup item will be destroyed when picked up.")]
        public BoolValue destroyOnPickup = new BoolValue(true);

        [Tooltip("If not empty, the item will be placed in this slot.")]
        public StringValue slot;
        
        public override Deferred CanInteract(CATContext context)
        {
            var dlist = new Collections.List<Deferred>();

            target.WithTargets(context, obj => {
                var pi = obj.GetComponent<PlacedItem>();
                // Targets without a PlacedItem add nothing, so if no target has one, only the base
                // check decides.
                if(pi == null) return;
                dlist.Add(pi.CanPickUp(context, interactor.First(context)));
            });
            dlist.Add(base.CanInteract(context));
            return Deferred.GatherResults(dlist)
            .AddCallback((object res, object[] p) => {
                var cres = res as Collections.List<object>;
                var i = 0;
                // Each gathered result is cast to bool and the first false ends the loop, so
                // results [true, false, true] give false.
                while(i < cres.Count) {
                    if(!((bool)cres[i])) return false;
                    i ++; 
                }
                return true;
            });
        }

        // Tries to activate this interaction
        public override Deferred Interact(CATContext context)
        {
            // Iterate over all the targets
            target.WithTargets(context, obj => {
                // Get the picked up item from the target.
                var pi = obj.GetComponent<PlacedItem>();
                if(pi == null) return;
                if(pi.item == null) return;

                // dropInto and pickerupper come from the same interactor lookup, so the inventory
                // receiving the item belongs to the character passed to PickUp.
                var dropInto = interactor.First(context);
                if(dropInto == null) return;

                var iman = dropInto.GetComponent<InventoryManager>();
                if(iman == null) return;

                var pickerupper = interactor.First(context);
                if(pickerupper == null) return;

                var tgtSlot = iman.GetSlotByName(slot.GetValue(context));

                // Add the item to the inventory manager.
                iman.AddItem(
                    pi.item,
                    tgtSlot,
                    true,
                    pi.count
                ).AddCallback((res2, p2) => {
                    var inventoryItem = res2 as InventoryItem;
                    // A result that is not an InventoryItem leaves the pickup untouched and is
                    // passed on unchanged.
                    if(inventoryItem == null) return res2;
                    pi.ApplyAttachments(context, inventoryItem);
                    pi.PickUp(pickerupper);
                    // The pickup goes once its item is in the inventory and the pickup notice
                    // has gone out.
                    if(destroyOnPickup.GetValue(context)) {
                        GameObject.Destroy(obj);
                    }
                    return res2;
                });
            });

            // base.Interact runs straight away and does not wait for the AddItem callbacks started
            // above.
            return base.Interact(context);
        }
    }
} // namespace EldeVia.RPG.Inventory
