using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that causes a character to pick up a placed item.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Cause target to pick up an item and put it in a slot.",
		"target: The Character to pick up the item.",
		"item: The item to pick up.",
		"slot: The slot to put the item in. If not specified, any open slot will be used.")]
	public class PickUpItemAction : CATInstantAction
	{
		/// <summary>
		/// Who to pick the item up.
		/// </summary>
		[Tooltip("The Character to pick up the item.")]
		public CATarget target;
		/// <summary>
		/// The item to pick up.
		/// </summary>
		[Tooltip("The item to pick up.")]
		public CATarget item;
		/// <summary>
		/// The slot to put the item in to.
		/// </summary>
		[Tooltip("The slot to put the item in. If not specified, any open slot will be used.")]
		public EquipSlotValue slot;
		
		/// <summary>
		/// Runs a nested loop over characters and placed items, so each character tries to take
		/// every placed item in turn.
		/// </summary>
		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, delegate (GameObject obj)
			{
				var mgr = obj.GetComponent<InventoryManager>();

				if(mgr == null)
				{
					return;
				}

				item.WithTargets(context, delegate (GameObject iobj)
				{
					var pitem = iobj.GetComponent<PlacedItem>();

					if(pitem == null)
					{
						return;
					}

					// CanPickUp is deferred; the add and pick-up happen only when it resolves to
					// true, and the callback casts the result to bool, so a non-bool result
					// throws.
					pitem.CanPickUp(context, obj).AddCallback(delegate (object res, object[] args)
					{
						if((bool)res)
						{
							if(pitem.item == null)
							{
								Debug.LogError("PickUpItemAction: The selected item (" + pitem.name + ") did not have its Inventory Item set.");
								return null;
							}

							// Adds the whole stack of the placed item (pitem.count), not just one,
							// and the slot may be left unset for any open slot.
							return mgr.AddItem(pitem.item, slot.GetValue(context), true, pitem.count).AddCallback(delegate (object res2, object[] p2)
							{
								var itm = res2 as InventoryItem;
								if(itm == null)
								{
									return res2;
								}

								// Attachments are applied to the inventory copy that was returned,
								// before PickUp runs on the placed object; a failed add leaves the
								// placed item untouched.
								pitem.ApplyAttachments(context, itm);

								pitem.PickUp(obj);
								return res2;
							});
						}

						return null;
					});
				});
			});
		}

		/// <summary>
		/// Validate this instance.
		/// </summary>
		/// <returns>Returns a list of validation results.</returns>
		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("target"));
			list.AddRange(ValidateField("item"));
			list.AddRange(ValidateField("slot"));
			return list;
		}
	}
}
