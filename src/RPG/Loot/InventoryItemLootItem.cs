/*
 * Grants one inventory item as loot, either by spawning a pickup prefab in the world or by adding
 * the item to each target's InventoryManager, and then rolls weighted random attachments onto
 * whichever object resulted. Grant first resolves an IInventoryService through the Conductor and
 * bails out with a false Deferred if there is none. The spawn path works synchronously on the
 * instantiated prefab, while the inventory path chains service lookups and adds. Both paths end by
 * returning base.Grant, which does not wait for the item or attachment Deferreds to resolve.
 */
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Loot
{
    /// <summary>
    /// A loot item for giving items from inventories
    /// </summary>
    [CATegory("RPG/Inventory")]
    [CATegory("RPG/Loot")]
    public class InventoryItemLootItem : LootTableItem
    {
        /// <summary>
        /// The Character to give the item to (typically Owner)
        /// </summary>
        [Tooltip("The Character to give the item to (typically Owner)")]
        public CATarget target;

        /// <summary>
        /// If set, the Pickup Item Prefab will be spawned.
        /// </summary>
        [Tooltip("If set, the Pickup Item Prefab will be spawned.")]
        public BoolValue spawnAtPosition;

        /// <summary>
        /// The position to spawn the Pickup Item Prefab.
        /// </summary>
        [Tooltip("The position to spawn the Pickup Item Prefab.")]
        public CATargetPosition position;

        /// <summary>
        /// The name of the Asset Bundle the Item is in.
        /// </summary>
        [Tooltip("The name of the Asset Bundle the Item is in.")]
        public AssetBundleNameValue bundleName;

        /// <summary>
        /// The name of the Item
        /// </summary>
        [Tooltip("The name of the Item")]
        public StringValue itemName;

        /// <summary>
        /// The quantity to give out.
        /// </summary>
        [Tooltip("The quantity to give out.")]
        public IntegerValue count = new IntegerValue(1);

        /// <summary>
        /// If set along with Spawn At Position, the item will be placed on the ground using a raycast.
        /// </summary>
        [Tooltip("If set along with Spawn At Position, the item will be placed on the ground using a raycast.")]
        public BoolValue placeOnGround;

        /// <summary>
        /// Minimum number of random Attachments to roll
        /// </summary>
        [Tooltip("Minimum number of random Attachments to roll")]
        public IntegerValue minAttachments;

        /// <summary>
        /// Maximum number of random Attachments to roll
        /// </summary>
        [Tooltip("Maximum number of random Attachments to roll")]
        public IntegerValue maxAttachments;

        /// <summary>
        /// List of attachments to randomly add.
        /// </summary>
        [Tooltip("List of attachments to randomly add.")]
        public List<AttachmentSpecifier> attachments;

        /// <summary>
        /// Give the item to the user!
        /// </summary>
        /// <param name="context">The runtime context</param>
        /// <returns>The resulting Deferred value.</returns>
        public override Deferred Grant(CATContext context)
        {
            // Both the Conductor and its IInventoryService are required even on the spawn path,
            // because AddAttachments fetches attachments through the service.
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                Debug.LogWarning("Using Inventory requires an inventory Service!", gameObject);
                return Deferred.Succeed(false);
            }
            IInventoryService isvc = conductor.GetLocalServiceByInterface<IInventoryService>();
            if (isvc == null)
            {
                Debug.LogWarning("Using Inventory requires an inventory Service!", gameObject);
                return Deferred.Succeed(false);
            }

            // Spawning and granting are exclusive, so when spawnAtPosition is true the targets are
            // never given anything directly.
            if (spawnAtPosition.GetValue(context))
            {
                // We must spawn the item here.
                Vector3 vector = position.FirstPosition(context);
                // pickupItemPrefab is a field of LootTableItem; without it there is nothing to
                // spawn, so the grant resolves to false.
                GameObject pickupItem = pickupItemPrefab.GetValue(context);
                if (pickupItem == null)
                {
                    Debug.LogError("Loot Item set to spawn Inventory Item without pickup item prefab.", gameObject);
                    return Deferred.Succeed(false);
                }

                GameObject pickup = GameObject.Instantiate(pickupItem);
                if (placeOnGround.GetValue(context))
                {
                    RaycastHit hit;
                    // The ray starts 2 units above the chosen position and points straight down,
                    // so a spawn point slightly below the ground still snaps up to it. On a miss
                    // the original position is kept.
                    if (Physics.Raycast(vector + new Vector3(0, 2, 0), new Vector3(0, -1, 0), out hit))
                    {
                        // if we're over something, we'll align to it
                        vector = hit.point;
                    }
                }
                pickup.transform.position = vector;
                PlacedItem pitem = pickup.GetComponent<PlacedItem>();
                // The count is only applied when the prefab carries a PlacedItem; other prefabs
                // keep their own setup.
                if (pitem != null)
                {
                    pitem.count = count.GetValue(context);
                }
                AddAttachments(isvc, context, pickup);
            }
            else
            {
                // Each target without an InventoryManager is skipped silently, so a mixed target
                // list only rewards the characters that have inventories.
                target.WithTargets(context, (obj) =>
                {
                    InventoryManager iman = obj.GetComponent<InventoryManager>();
                    if (iman == null)
                    {
                        return;
                    }
                    // We must grant the item here
                    isvc.GetItem(new BundledItemReference()
                    {
                        assetName = itemName.GetValue(context),
                        assetBundleName = bundleName.GetValue(context)
                    })
                    .AddCallback((result, args) =>
                    {
                        InventoryItem ii = result as InventoryItem;
                        if (ii == null)
                        {
                            return result;
                        }
                        // instantiate: true makes the manager work with a copy, so the attachments
                        // below go onto the result2 instance and never onto the asset returned by
                        // the service.
                        iman.AddItem(ii, slot: null, instantiate: true, count: count.GetValue(context))
                        .AddCallback((result2, args2) =>
                        {
                            InventoryItem inventoryItem = result2 as InventoryItem;
                            if (inventoryItem == null)
                            {
                                return result2;
                            }

                            return AddAttachments(isvc, context, inventoryItem.gameObject);
                        });
                        // The outer callback passes on the fetched item rather than the AddItem
                        // chain, so callers of this Deferred do not wait for the add or the
                        // attachments.
                        return result;
                    });
                    return;
                });
            }

            return base.Grant(context);
        }

        /// <summary>
        /// Picks a random number of attachments by weight, fetches each one from the service and
        /// applies it to the item, returning a Deferred that gathers every fetch.
        /// </summary>
        private Deferred AddAttachments(IInventoryService isvc, CATContext context, GameObject item)
        {
            int min = minAttachments.GetValue(context);
            int max = maxAttachments.GetValue(context);

            // A max of zero disables attachments entirely, whatever min is.
            if (max == 0)
            {
                return Deferred.Succeed(false);
            }

            List<Deferred> allds = new List<Deferred>();

            // The integer overload of Random.Range excludes max, so min 1 and max 3 rolls either 1
            // or 2 attachments.
            int amount = UnityEngine.Random.Range(min, max);
            float weightPot = 0;
            // weightPot is the sum of all weights and bounds each roll, so weights only matter
            // relative to each other.
            for (int i = 0; i < attachments.Count; i++)
            {
                weightPot += attachments[i].weight.GetValue(context);
            }

            for (int i = 0; i < amount; i++)
            {
                float rand = UnityEngine.Random.Range(0, weightPot);
                // The roll walks the list, subtracting each weight until it falls below one. With
                // weights 2 and 3 (pot 5), a roll of 3.5 misses the first, drops to 1.5 and picks
                // the second.
                for (int j = 0; j < attachments.Count; j++)
                {
                    float wght = attachments[j].weight.GetValue(context);
                    if (rand < wght)
                    {
                        // The same specifier can be picked on several rolls, so an item may
                        // receive duplicate attachments.
                        allds.Add(isvc.GetAttachment(new BundledItemReference()
                        {
                            assetBundleName = attachments[j].bundleName.GetValue(context),
                            assetName = attachments[j].attachmentName.GetValue(context)
                        })
                        .AddCallback((result, args) =>
                        {
                            // Anything that is not an Attachment is passed through unchanged and
                            // nothing is attached for that roll.
                            if (result as Attachment == null)
                            {
                                return result;
                            }

                            InventoryItem iitem = item.GetComponent<InventoryItem>();
                            if (iitem != null)
                            {
                                // On an InventoryItem the attachment is added through its own
                                // Deferred, which becomes the result of this roll.
                                return iitem.AddAttachment(context, result as Attachment);
                            }
                            PlacedItem pitem = item.GetComponent<PlacedItem>();
                            if (pitem != null)
                            {
                                // A PlacedItem instantiates the attachment as a child of itself,
                                // so it is stored on the pickup until it is picked up.
                                pitem.AddAttachment(context, result as Attachment);
                            }
                            return result;
                        }));
                        // Only one attachment is chosen per roll; the break stops the walk once a
                        // weight matches.
                        break;
                    }

                    rand -= wght;
                }
            }

            return Deferred.GatherResults(allds);
        }

        /// <summary>
        /// Validates all the values of the Functions
        /// </summary>
        /// <returns>A list of validation results.</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("spawnAtPosition"));
            results.AddRange(ValidateField("position"));
            results.AddRange(ValidateField("bundleName"));
            results.AddRange(ValidateField("itemName"));
            results.AddRange(ValidateField("count"));
            results.AddRange(ValidateField("placeOnGround"));
            results.AddRange(ValidateField("minAttachments"));
            results.AddRange(ValidateField("maxAttachments"));

            // Each specifier is validated by its own Validate, so its results are labelled with
            // its own field names (bundleName, attachmentName, weight) rather than with this
            // list's name.
            for (int i = 0; i < attachments.Count; i++)
            {
                results.AddRange(attachments[i].Validate());
            }

            return results;
        }
    }
}
