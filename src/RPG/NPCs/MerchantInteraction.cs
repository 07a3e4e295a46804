using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.VirtualCurrencies;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Interactions;

namespace EldeVia.RPG.NPCs {
    /// <summary>
    /// Allows the player to buy or sell things.
    /// </summary>
    /// <param name="buyDiscount">How much of a discount to give when buying back items from the player. Value between 0[0%](no discount) - 1[100%](free).</param>
    /// <param name="limitQuantity">If checked, the merchant will have a limited inventory</param>
    /// <param name="sellerOnly">If checked, the merchant won't buy items from the player.</param>
    /// <param name="sellBoughtItems">If checked, the merchant will resell any items bought from the player.</param>
    /// <param name="windowPrefab">The UI prefab.</param>
    /// <param name="windowParent">The parent game object under which to place the window prefab.</param>
    /// <param name="startTrigger">The trigger that will start the interaction.</param>
    ///<param name="cancelTrigger">The trigger to start the cancel callback.</param>
    [CATegory("RPG/NPCs")]
    public class MerchantInteraction : Interaction {
        [Tooltip("How much of a discount to give when buying back items from the player.")]
        public FloatValue buyDiscount;
        [Tooltip("If checked, the merchant will have a limited inventory")]
        public BoolValue limitQuantity;
        [Tooltip("If checked, the merchant won't buy items from the player.")]
        public BoolValue sellerOnly;
        [Tooltip("If checked, the merchant will resell any items bought from the player.")]
        public BoolValue sellBoughtItems;
        [Tooltip("Used to specify the merchant UI")]
        public GameObjectValue windowPrefab;
        [Tooltip("The parent game object under which to place the window prefab.")]
        public CATarget windowParent;

        public List<EldeVia.RPG.Inventory.InventoryItem> Items {
            get {
                // Items come from the InventoryManager on this object or one of its parents, which
                // is treated as the merchant's stock. This throws if no manager is found.
                return GetComponentInParent<InventoryManager>().Items;
            }
        }
        /// <summary>
        /// Each item's GameObject, in inventory order, so UI data binding can use the objects
        /// directly.
        /// </summary>
        public List<GameObject> BindableItems
        {
            get
            {
                var items = Items;
                var rv = new List<GameObject>();
                for(var i = 0; i < items.Count; ++i) {
                    rv.Add(items[i].gameObject);
                }
                return rv;
            }
        }
        private GameObject window;
        
        ///<summary>See <see cref="CATerpillar.Interaction.CanInteract(CATContext)"/>.</summary>
        ///<param name="context">The CAT context.</param>
        public override EldeVia.Deferred CanInteract(CATContext context)
        {
            // A merchant that only sells has nothing to offer with empty stock, so interaction is
            // refused before the base checks run.
            if(sellerOnly.GetValue(context) && Items.Count == 0) {
                return EldeVia.Deferred.Succeed(false);
            }
            return base.CanInteract(context);
        }
        ///<summary>See <see cref="CATerpillar.Interaction.Interact(CATContext)"/>.</summary>
        ///<param name="context">The CAT context.</param>
        public override EldeVia.Deferred Interact(CATContext context)
        {
            Transform parent = null;
            // Only one window may be open per merchant, and a second Interact returns false while
            // it exists.
            if(window != null) {
                return EldeVia.Deferred.Succeed(false);
            }
            // If no parent resolves, the window is instantiated at the scene root.
            var parg = windowParent.First(context);
            if(parg != null) {
                parent = parg.transform;
            }
            var go = GameObject.Instantiate(windowPrefab.GetValue(context), parent);
            // The context goes to a DataBindBase on the root or, failing that, to the direct
            // children only; deeper descendants do not receive it.
            var dbb = go.GetComponent<DataBindBase>();
            if(dbb != null) {
                dbb.SetContext(context);
            } else {
                for(var i = 0; i < go.transform.childCount; ++i) {
                    var child = go.transform.GetChild(i);
                    dbb = child.GetComponent<DataBindBase>();
                    if(dbb == null) { continue; }
                    dbb.SetContext(context);
                }
            }
            window = go;
            return base.Interact(context);
        }

        ///<summary>Sell an InventoryItem to the Merchant.</summary>
        ///<param name="context">The provided CATContext.</param>
        ///<param name="item">The InventoryItem.</param>
        ///<param name="seller">The GameObject that's selling the item.</param> 
        ///<param name="merchant">The GameObject that's buying the item.</param> 
        public EldeVia.Deferred SellToMerchant(CATContext context, InventoryItem item, GameObject seller, GameObject merchant) {
            if(sellerOnly.GetValue(context)) { return EldeVia.Deferred.Fail(new Exception("This merchant only sells.")); }
            var si = sellBoughtItems.GetValue(context);
            var iman = seller.GetComponent<InventoryManager>();
            if(iman == null) { return EldeVia.Deferred.Fail(new Exception("No Inventory Manager available on seller.")); }
            var biman = merchant.GetComponent<InventoryManager>();
            if(biman == null) { return EldeVia.Deferred.Fail(new Exception("No Inventory Manager available on buyer.")); }
            var cost = item.GetComponent<Price>();
            if(cost == null) { return EldeVia.Deferred.Fail(new Exception("No Cost available.")); ; }

            var cond = Conductor.GetConductor();
            if(cond == null) { return EldeVia.Deferred.Fail(new Exception("No conductor available.")); ; }

            var inservice = cond.GetLocalServiceByInterface<IInventoryService>();
            if(inservice == null) { return EldeVia.Deferred.Fail(new Exception("No Inventory Service available.")); ; }

            // The count is captured before the item is removed, because the callback runs later.
            var cnt = item.count;
            return inservice.GetItem(item.bundledItem).AddCallback((res, p) => {
                var itm = res as InventoryItem;
                // If the inventory service cannot resolve the bundled item, the seller keeps it
                // and receives no money.
                if(itm == null) { return res; }
                iman.RemoveItem(item);
                // The price is granted once per unit, scaled by buyDiscount. For example, 3 units
                // give 3 separate grants.
                for(var i = 0; i < cnt; ++i) {
                    cost.Grant(context, buyDiscount.GetValue(context));
                }
                if(si) {
                    // The service's item is added, not the sold instance, and it keeps the full
                    // count.
                    biman.AddItem(itm, null, true, cnt);
                }
                return res;
            });
        }

        ///<summary>Buy an InventoryItem from the Merchant.</summary>
        ///<param name="context">The provided CATContext.</param>
        ///<param name="item">The InventoryItem.</param>
        ///<param name="buyer">The GameObject that's buying the item.</param> 
        ///<param name="seller">The GameObject that's selling the item.</param> 
        public EldeVia.Deferred BuyFromMerchant(CATContext context, InventoryItem item, GameObject buyer, GameObject seller)
        {
            var siman = seller.GetComponent<InventoryManager>();
            if(siman == null) { return EldeVia.Deferred.Fail( new Exception("No Inventory Manager available on seller.")); ; }
            var biman = buyer.GetComponent<InventoryManager>();
            if(biman == null) { return EldeVia.Deferred.Fail(new Exception("No Inventory Manager available on buyer.")); ; }
            var cost = item.GetComponent<Price>();
            if(cost == null) { return EldeVia.Deferred.Fail(new Exception("No Cost available.")); ; }

            // Funds are checked before any deferred work, but Spend happens later in the callback
            // without a second check.
            if(!cost.HasEnough(context)) { return EldeVia.Deferred.Fail(new Exception("Not enough money available.")); ; }

            var cond = Conductor.GetConductor();
            if(cond == null) { return EldeVia.Deferred.Fail(new Exception("No Conductor available.")); ; }

            var inservice = cond.GetLocalServiceByInterface<IInventoryService>();
            if(inservice == null) { return EldeVia.Deferred.Fail(new Exception("No Inventory Service available.")); ; }

            // The buyer's slot check runs up front, so a full inventory fails before the service
            // is queried.
            if(!biman.HasAvailableSlot(item)) { return EldeVia.Deferred.Fail(new Exception("No slot available.")); ; }

            return inservice.GetItem(item.bundledItem).AddCallback((res, p) => {
                var itm = res as InventoryItem;

                if(itm == null) {
                    Debug.LogWarning("Missing item " + item.name + " in Inventory Service!");
                    return res;
                }

                // Exactly one unit is bought per call, whatever the listed item's count.
                biman.AddItem(itm, null, true, 1);
                cost.Spend(context);

                // Stock only goes down when quantity is limited; otherwise the merchant can sell
                // without limit.
                if(limitQuantity.GetValue(context)) {
                    siman.RemoveItem(item, 1);
                }
                return res;
            });
        }
        ///<summary>See <see cref="CATerpillar.CATEntity.Validate()"/></summary>
        public override List<ValidationResult> Validate()
        {
            var rv = base.Validate();

            rv.AddRange(ValidateField("buyDiscount"));
            rv.AddRange(ValidateField("limitQuantity"));
            rv.AddRange(ValidateField("sellerOnly"));
            rv.AddRange(ValidateField("sellBoughtItems"));
            rv.AddRange(ValidateField("windowPrefab"));
            rv.AddRange(ValidateField("windowParent"));

            return rv;
        }
    }
}
