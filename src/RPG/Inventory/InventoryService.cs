/*
 * Supplies item and attachment prefabs by asset name. A match in the inspector-filled lists is
 * returned at once; otherwise the asset is downloaded through its BundledItemReference, tagged
 * with that reference and appended to the list, so the next request is served from the list.
 * Initialize gives each listed item a reference named after itself.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;

namespace EldeVia.RPG.Inventory
{
	[CATegory("Services")]
	public class InventoryService : ServiceBehaviour, IInventoryService
	{
		[Tooltip("Default prefab to use when creating placed items.")]
		public GameObject defaultPlacedItemPrefab;
		[Tooltip("If not using Asset Bundles and using persistence, all Items must be in this list.")]
		public List<InventoryItem> availableItems;
		[Tooltip("If not using Asset Bundles and using persistence, all Attachments must be in this list.")]
		public List<Attachment> availableAttachments;

		public void Initialize(Conductor conductor)
		{
			for (int i = 0; i < availableItems.Count; ++i)
			{
				availableItems[i].bundledItem = new BundledItemReference()
				{
					assetName = availableItems[i].name
				};
			}
		}

		public Deferred Stop()
		{
			return null;
		}

		public GameObject GetPlacedItemPrefab()
		{
			return defaultPlacedItemPrefab;
		}

		/// <summary>
		/// Resolves with the first listed item whose name equals the asset name. A download that
		/// yields no InventoryItem passes its result on without being cached.
		/// </summary>
		public Deferred GetItem(BundledItemReference itemName)
		{
			for (int i = 0; i < availableItems.Count; ++i)
			{
				if (availableItems[i].name == itemName.assetName)
					return Deferred.Succeed(availableItems[i]);
			}

			return itemName.DownloadAndLoad<InventoryItem>().AddCallback((res, p) =>
			{
				InventoryItem item = res as InventoryItem;
				if (item == null)
					return res;
				item.bundledItem = itemName;
				availableItems.Add(item);
				return res;
			});
		}

		public Deferred GetAttachment(BundledItemReference attachmentBundle)
		{
			for (int i = 0; i < availableAttachments.Count; ++i)
			{
				if (availableAttachments[i].name == attachmentBundle.assetName)
					return Deferred.Succeed(availableAttachments[i]);
			}

			return attachmentBundle.DownloadAndLoad<Attachment>().AddCallback((res, p) =>
			{
				Attachment attachment = res as Attachment;
				if (attachment == null)
					return res;
				attachment.bundledItem = attachmentBundle;
				availableAttachments.Add(attachment);
				return res;
			});
		}
	}
}
