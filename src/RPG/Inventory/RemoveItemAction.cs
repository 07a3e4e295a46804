using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that removes an item from a character's inventory.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Removes an item from target's inventory.",
		"target: The Character to remove the item from.",
		"itemName: The name of the item to remove.")]
	public class RemoveItemAction : CATInstantAction
	{
		/// <summary>
		/// The Character to remove the item from.
		/// </summary>
		[Tooltip("The Character to remove the item from.")]
		public CATarget target;
		/// <summary>
		/// The name of the item to remove.
		/// </summary>
		[Tooltip("The name of the item to remove.")]
		public StringValue itemName;

		/// <summary>
		/// Removes the named item from each target that has an InventoryManager; other targets are
		/// skipped silently.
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

				// Only the name is passed, without a quantity, so how much is removed is left to
				// the manager's single-argument overload.
				mgr.RemoveItem(itemName.GetValue(context));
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
			return list;
		}
	}
}
