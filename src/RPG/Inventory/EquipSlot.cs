/*
 * Treats the first child InventoryItem as the equipped item, admits items through child
 * conditions, and runs child actions on equip and unequip. Equip first awaits CanEquip, then
 * reparents the item, spawns its equip prefab under each attach point target, and runs the child
 * actions not flagged Stop. Unequip destroys those spawned objects and runs the Stop actions.
 * GetState reduces the held item and its attachments to name and bundle dictionaries, and SetState
 * rebuilds them through the IInventoryService found on the Conductor.
 */
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Storage;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    [CATegory("RPG/Inventory")]
    [CATAllowSubObjects(new[] { typeof(InventoryItem) })]
    public class EquipSlot : CATEventManager
    {
        [Tooltip("The type of slot.")]
        public EquipSlotType slotType;
        [Tooltip("Types of items allowed in this slot.")]
        public InventoryItemType allowedItemTypes;
        [Tooltip("Items with Equip Prefabs will instantiate the prefab here.")]
        public CATarget attachPoint;

        // Copies of the item's equip prefab spawned by Equip or SetState, which Unequip destroys.
        // Each equip replaces the list, so only the latest set is tracked.
        private List<GameObject> equippedObjects;

        public Deferred Equip(CATContext context, InventoryItem item)
        {
            // Nothing moves until every child condition has answered, because the slot change
            // happens only inside this callback.
            return CanEquip(context, item).AddCallback((result, args) =>
            {
                // A rejected item resolves the returned deferred with null instead of a result
                // list.
                if (!(bool)result) return null;
                // Reparenting makes the item a child of the slot, which is how Item, Occupied and
                // Weight find it.
                item.transform.parent = transform;
                if (item.equipPrefab != null && attachPoint != null)
                {
                    equippedObjects = new List<GameObject>();
                    attachPoint.WithTargets(context, obj =>
                    {
                        equippedObjects.Add(Instantiate(item.equipPrefab, obj.transform));
                    });
                }

                var dlist = new List<Deferred>();
                FilterChildren<CATAction>(arg =>
                {
                    // Child actions flagged Stop are skipped on equip and run on unequip; returning
                    // false keeps FilterChildren from collecting anything.
                    if ((arg.actionTypes & CATActionType.Stop) != 0) return false;
                    dlist.Add(arg.Run(context));
                    return false;
                });

                // With no actions to run the result is null; otherwise it is the gathered results
                // of the actions.
                if (dlist.Count == 0) return null;
                return Deferred.GatherResults(dlist);
            });
        }

        public Deferred Unequip(CATContext context, InventoryItem item)
        {
            // Moves the item to the scene root so it no longer counts as this slot's child.
            item.transform.parent = null;
            if (equippedObjects != null)
            {
                for (int i = 0; i < equippedObjects.Count; i++) Destroy(equippedObjects[i]);
                equippedObjects = null;
            }

            var dlist = new List<Deferred>();
            FilterChildren<CATAction>(arg =>
            {
                // Only actions flagged Stop run here, the mirror of the filter in Equip.
                if ((arg.actionTypes & CATActionType.Stop) == 0) return false;
                dlist.Add(arg.Run(context));
                return false;
            });

            if (dlist.Count == 0) return null;
            return Deferred.GatherResults(dlist);
        }

        public Deferred CanEquip(CATContext context, InventoryItem item)
        {
            // Conditions get a context derived from the caller's, with the candidate item and this
            // slot placed in its scope under "item" and "slot".
            var newContext = new CATContext(context);
            newContext.scope["item"] = new InventoryItemValue(item);
            newContext.scope["slot"] = new EquipSlotValue(this);
            var dlist = new List<Deferred>();
            var newTargets = new List<GameObject>();
            FilterChildren<CATCondition>(arg =>
            {
                dlist.Add(arg.Check(newContext, newTargets));
                return false;
            });
            // A slot with no child conditions accepts any item.
            if (dlist.Count == 0) return Deferred.Succeed(true);
            return Deferred.GatherResults(dlist).AddCallback((result, args) =>
            {
                // Every condition must pass: a single false among the gathered results rejects the
                // item.
                var list = result as List<object>;
                for (int i = 0; i < list.Count; i++)
                    if (!(bool)list[i])
                        return false;
                return true;
            });
        }

        public InventoryItem Item
        {
            get
            {
                // Returns null when the slot holds no InventoryItem; if there are several, the
                // first one found wins.
                var results = FilterChildren<InventoryItem>();
                if (results.Count == 0) return null;
                return results[0];
            }
        }

        public bool Occupied
        {
            get
            {
                return Item != null;
            }
        }

        public float Weight
        {
            get
            {
                var item = Item;
                // An empty slot weighs 0.
                if (item == null) return 0f;
                return item.weight;
            }
        }

        // An empty slot gives an empty dictionary. Otherwise there is one "item" entry holding the
        // name, bundle, count and a list of attachment entries.
        public Dictionary<string, object> GetState(IStorageService service)
        {
            var data = new Dictionary<string, object>();
            var item = Item;
            if (item != null)
            {
                var itemData = new Dictionary<string, object>();
                data["item"] = itemData;
                // Bundled items store their asset name and bundle; other items store their object
                // name and an empty bundle.
                if (item.bundledItem != null)
                {
                    itemData["name"] = item.bundledItem.assetName;
                    itemData["bundle"] = item.bundledItem.assetBundleName;
                }
                else
                {
                    itemData["name"] = item.name;
                    itemData["bundle"] = string.Empty;
                }
                itemData["count"] = item.count;
                var attachments = item.Attachments;
                var attachmentData = new List<object>();
                itemData["attachments"] = attachmentData;
                for (int i = 0; i < attachments.Count; i++)
                {
                    var attachment = new Dictionary<string, object>();
                    attachmentData.Add(attachment);
                    if (attachments[i].bundledItem != null)
                    {
                        attachment["name"] = attachments[i].bundledItem.assetName;
                        attachment["bundle"] = attachments[i].bundledItem.assetBundleName;
                    }
                    else
                    {
                        attachment["name"] = attachments[i].name;
                        attachment["bundle"] = string.Empty;
                    }
                }
            }
            return data;
        }

        public void SetState(IStorageService service, Dictionary<string, object> state)
        {
            // Restoring is asynchronous: the item is fetched from the inventory service, and this
            // method returns before the item exists. It does nothing if there is no Conductor or
            // no IInventoryService.
            if (state.ContainsKey("item"))
            {
                var itemState = state["item"] as Dictionary<string, object>;
                var cond = Conductor.GetConductor();
                if (cond == null) return;
                var isvc = cond.GetLocalServiceByInterface<IInventoryService>();
                if (isvc == null) return;
                var bundle = new BundledItemReference()
                {
                    assetName = (string)itemState["name"],
                    assetBundleName = (string)itemState["bundle"]
                };
                isvc.GetItem(bundle).AddCallback((res, p) =>
                {
                    var item = res as InventoryItem;
                    if (item == null) return res;
                    // The copy is made under this slot, keeps the source name, and points prefab
                    // and bundledItem back at what was loaded.
                    var newItem = Instantiate(item, this.transform);
                    newItem.gameObject.name = item.name;
                    newItem.count = (int)itemState["count"];
                    newItem.prefab = item;
                    newItem.bundledItem = bundle;
                    var attachments = itemState["attachments"] as Dictionary<string, object>[];
                    if (attachments != null)
                    {
                        for (int i = 0; i < attachments.Length; i++)
                        {
                            var attachment = attachments[i];
                            var abundle = new BundledItemReference()
                            {
                                assetBundleName = (string)attachment["bundle"],
                                assetName = (string)attachment["name"]
                            };
                            // Each attachment is fetched and attached in its own callback, so
                            // attachments can arrive after the item's OnEquip state change.
                            isvc.GetAttachment(abundle).AddCallback((res2, p2) =>
                            {
                                var att = res2 as Attachment;
                                if (att == null) return res2;
                                var newAtt = Instantiate(att, newItem.transform);
                                newAtt.name = att.name;
                                newAtt.bundledItem = abundle;
                                newAtt.Attach(new CATContext(newItem.gameObject), newItem.gameObject);
                                return res2;
                            });
                        }
                    }
                    // Equip prefab targets and the OnEquip state are resolved against the
                    // InventoryManager found among this slot's parents.
                    var ctx = new CATContext(this.GetComponentInParent<InventoryManager>().gameObject);
                    if (newItem.equipPrefab != null && attachPoint != null)
                    {
                        equippedObjects = new List<GameObject>();
                        attachPoint.WithTargets(ctx, obj =>
                        {
                            equippedObjects.Add(UnityEngine.Object.Instantiate(newItem.equipPrefab, obj.transform));
                        });
                    }
                    // Unlike Equip, no conditions or child actions run here; the item only enters
                    // its OnEquip state.
                    newItem.ChangeState("OnEquip", new CATContext(ctx, newItem.gameObject));
                    return res;
                });
            }
        }
    }
}
