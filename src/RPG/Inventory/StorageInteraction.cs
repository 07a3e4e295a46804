/*
 * Opens a storage window and moves items between two inventories as a CAT interaction. When
 * waitForOpen is set, CanInteract requires at least one running ChestBehavior under a target to
 * report open before the base check is consulted. Interact instantiates the window prefab under
 * the first windowParent, or with no parent when there is none, and hands the context to its data
 * binding. AddToStorage and RemoveFromStorage look up the item's bundled item through the
 * inventory service and then move it between the two InventoryManagers. AddToStorage removes
 * before adding, while RemoveFromStorage removes only after the add does not report false.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.InteractiveObjects;
using System;
using UnityEngine;
using UnityEngine.UI;
using Collections = System.Collections.Generic;
using System.Linq;


namespace EldeVia.RPG.Inventory {
    public class StorageInteraction : Interaction {
        public CATarget target;
        public BoolValue waitForOpen;
        public GameObjectValue windowPrefab;
        public CATarget windowParent;

        public override Deferred CanInteract(CATContext context)
        {
            if(waitForOpen.GetValue(context)) {
                var isOk = false;
                target.WithTargets(context, obj => {
                    var r = obj.GetComponentsInChildren<ChestBehavior>();
                    for(var i = 0; i < r.Length; i ++) {
                        // One open chest among all targets is enough, and a chest that is not
                        // running is skipped even if its isOpen is true.
                        if(!r[i].IsRunning) continue;
                        if(r[i].isOpen.GetValue(context)) {
                            isOk = true;
                        }
                    }

                });
                if(!isOk) {
                    // Returning false here skips the base check entirely.
                    return Deferred.Succeed(false);
                }
            }
            return base.CanInteract(context);
        }

        public override Deferred Interact(CATContext context)
        {
            Transform parent = null;
            var tgtParent = windowParent.First(context);
            if(tgtParent != null)
                parent = tgtParent.transform;

            var wnd = GameObject.Instantiate(windowPrefab.GetValue(context), parent);
            var dataB = wnd.GetComponent<DataBindBase>();
            if(dataB != null) {
                dataB.SetContext(context);
            } else {
                // If the window root has no DataBindBase, each direct child that has one gets the
                // context; deeper descendants are not searched.
                for(var i = 0; i < wnd.transform.childCount; i ++) {
                    var child = wnd.transform.GetChild(i);
                    dataB = child.GetComponent<DataBindBase>();
                    if(dataB == null) continue;
                    dataB.SetContext(context);
                }
            }


            return base.Interact(context);
        }

        public Deferred AddToStorage(
            CATContext context, InventoryItem item, 
            GameObject seller, GameObject merchant)
        {
            var iman = seller.GetComponent<InventoryManager>();
            if(iman == null) return Deferred.Fail(new Exception("No Inventory Manager Found on seller."));

            var biman = merchant.GetComponent<InventoryManager>();
            if(biman == null) return Deferred.Fail(new Exception("No Inventory Manager found on buyer."));

            var con = Conductor.GetConductor();
            if(con == null) return Deferred.Fail(new Exception("No Conductor found."));
            
            var inv = con.GetLocalServiceByInterface<IInventoryService>();
            if(inv == null) return Deferred.Fail(new Exception("No Inventory Service."));

            // The count is read before the asynchronous lookup, so the amount added is the item's
            // count at call time.
            var cnt = item.count;
            return inv.GetItem(item.bundledItem).AddCallback((res, p) => {
                var bi = res as InventoryItem;
                // With no free slot on the merchant nothing moves, and the looked-up item is still
                // returned as the result.
                if(!biman.HasAvailableSlot(bi)) return res;
                iman.RemoveItem(item);
                biman.AddItem(bi, null, true, cnt);
                return res;
            });
        }
        public void RemoveFromStorage(
            CATContext context, InventoryItem item, 
            GameObject buyer, GameObject seller)
        {
            var siman = seller.GetComponent<InventoryManager>();
            // A missing manager, Conductor or service ends this call silently, whereas
            // AddToStorage returns a failed Deferred.
            if(siman == null) return;

            var biman = buyer.GetComponent<InventoryManager>();
            if(biman == null) return;

            var con = Conductor.GetConductor();
            if(con == null) return;
            
            var inv = con.GetLocalServiceByInterface<IInventoryService>();
            if(inv == null) return;

            inv.GetItem(item.bundledItem).AddCallback((res, p) => {
                var bi = res as InventoryItem;
                if(bi == null) return res;
                // The slot check is made on the buyer's inventory, and the item leaves the storage
                // only once it was added.
                if(!biman.HasAvailableSlot(bi)) return res;
                biman.AddItem(bi, null, true, item.count).AddCallback((added, p2) => {
                    // Only an explicit false result stops the removal; any other result, such as
                    // an item, lets it go ahead.
                    if(added is bool && !(bool)added) return added;
                    siman.RemoveItem(item);
                    return added;
                });
                return res;
            });
        }
    }
}
