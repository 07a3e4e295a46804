/*
 * Inventory service contract. Item and attachment lookups take a bundled reference and return a
 * Deferred, and a further call returns the prefab for placed items.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Localization;
using EldeVia.CAT.Values;
using EldeVia.Player;
using EldeVia.Storage;
using EldeVia.AssetBundles;

namespace EldeVia.RPG.Inventory
{
    public interface IInventoryService : IService, ICATEventManager
    {
        Deferred GetItem(BundledItemReference itemName);
        Deferred GetAttachment(BundledItemReference attachmentBundle);
        GameObject GetPlacedItemPrefab();
    }
}
