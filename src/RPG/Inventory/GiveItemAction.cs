using System;
using System.Collections.Generic;
using EldeVia.AssetBundles;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that causes a character to equip a new instance of a certain item.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Give target a new instance of an item and equip it.",
		"target: The Character to give the item to.",
		"bundleName: The name of the Asset Bundle for the item.",
		"itemName: The name of the item.",
		"slot: If specified, the slot to put the item in.")]
	public class GiveItemAction : CATInstantAction
	{
		/// <summary>
		/// The Character to give the item to.
		/// </summary>
		[Tooltip("The Character to give the item to.")]
		public CATarget target;
		/// <summary>
		/// The name of the Asset Bundle for the item.
		/// </summary>
		[Tooltip("The name of the Asset Bundle for the item.")]
		public AssetBundleNameValue bundleName;
		/// <summary>
		/// The name of the item.
		/// </summary>
		[Tooltip("The name of the item.")]
		public StringValue itemName;
		/// <summary>
		/// Optional slot to put the item.
		/// </summary>
		[Tooltip("If specified, the slot to put the item in.")]
		public EquipSlotValue slot;

		/// <summary>
		/// Looks up the item through the inventory service and adds one new instance to every
		/// resolved target; nothing happens until the service's deferred fires.
		/// </summary>
		protected override void DoAction(CATContext context)
		{
			Conductor conduct = Conductor.GetConductor();
			if(conduct == null)
			{
				Debug.LogWarning("Can't Give item. No conductor.");
				return;
			}

			IInventoryService iser = conduct.GetLocalServiceByInterface<IInventoryService>();

			if(iser == null)
			{
				Debug.LogWarning("Can't give item. No Inventory service.");
				return;
			}

			// The item name and bundle are read once here, but the same fields are read again
			// inside the callback, so a context that changes in between can give a different name
			// in the log message.
			iser.GetItem(new BundledItemReference
			{
				assetName = itemName.GetValue(context),
				assetBundleName = bundleName.GetValue(context)
			}).AddCallback(delegate (object res, object[] p)
			{
				var item = res as InventoryItem;
				if(item == null)
				{
					Debug.LogWarning("Can't give item. Invalid item: " + itemName.GetValue(context));
					return res;
				}

				// The one fetched item is handed to every target in turn; targets without an
				// InventoryManager are passed over without a warning.
				target.WithTargets(context, delegate (GameObject obj)
				{
					var inv = obj.GetComponent<InventoryManager>();

					if(inv == null)
					{
						return;
					}

					// Always adds a count of 1, and the slot may be empty so the manager chooses
					// one.
					inv.AddItem(item, slot.GetValue(context), true, 1);
				});
				return res;
			});
		}

		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("bundleName"));
			list.AddRange(ValidateField("itemName"));
			list.AddRange(ValidateField("slot"));
			return list;
		}
	}
}
