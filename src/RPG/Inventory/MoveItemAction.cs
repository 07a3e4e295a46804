using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that moves an item between two equip slots of a character.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Move an item from one equip slot to another.",
		"target: The Character to move the items of.",
		"sourceName: The name of the source slot.",
		"destinationName: The name of the destination slot.")]
	public class MoveItemAction : CATInstantAction
	{
		/// <summary>
		/// The Character to move the items of.
		/// </summary>
		[Tooltip("The Character to move the items of.")]
		public CATarget target;
		/// <summary>
		/// The name of the source slot.
		/// </summary>
		[Tooltip("The name of the source slot.")]
		public StringValue sourceName;
		/// <summary>
		/// The name of the destination slot.
		/// </summary>
		[Tooltip("The name of the destination slot.")]
		public StringValue destinationName;

		/// <summary>
		/// Move an item from one equip slot to another
		/// </summary>
		protected override void DoAction(CATContext context)
		{
			// Both slot names are looked up per target, so the same names can resolve to different
			// slots on different characters.
			target.WithTargets(context, delegate (GameObject obj)
			{
				var mgr = obj.GetComponent<InventoryManager>();

				if(mgr == null)
				{
					return;
				}

				var source = mgr.GetSlotByName(sourceName.GetValue(context));
				var dest = mgr.GetSlotByName(destinationName.GetValue(context));

				// The result of either lookup goes straight to MoveItem, so a name that matches no
				// slot is handled by MoveItem itself.
				mgr.MoveItem(source, dest);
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
			list.AddRange(ValidateField("sourceName"));
			list.AddRange(ValidateField("destinationName"));
			return list;
		}
	}
}
