using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that removes a quantity of an item from a character's inventory.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Removes a quantity of an item from target's inventory.",
		"target: The Character to remove the item from.",
		"itemName: The name of the item to remove a quantity of.",
		"count: The quantity to remove.")]
	public class RemoveItemQuantityAction : CATInstantAction
	{
		/// <summary>
		/// The Character to remove the item from.
		/// </summary>
		[Tooltip("The Character to remove the item from.")]
		public CATarget target;
		/// <summary>
		/// The name of the item to remove a quantity of.
		/// </summary>
		[Tooltip("The name of the item to remove a quantity of.")]
		public StringValue itemName;
		/// <summary>
		/// The quantity.
		/// </summary>
		[Tooltip("The quantity to remove.")]
		public IntegerValue count;

		/// <summary>
		/// Removes count units of the named item from each target that has an InventoryManager.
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

				// The name and count are evaluated per target, so a context-dependent count can
				// differ between characters.
				mgr.RemoveItem(itemName.GetValue(context), count.GetValue(context));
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
			list.AddRange(ValidateField("itemName"));
			list.AddRange(ValidateField("count"));
			return list;
		}
	}
}
