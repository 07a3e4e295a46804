using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that removes a named attachment from an item.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Removes an attachment from an item.",
		"item: The item from which to remove the attachment.",
		"attachmentName: The name of the attachment to remove.")]
	public class RemoveAttachmentAction : CATInstantAction
	{
		/// <summary>
		/// The item to remove the attachment from.
		/// </summary>
		[Tooltip("The item from which to remove the attachment.")]
		public CATarget item;
		/// <summary>
		/// The name of the attachment to remove.
		/// </summary>
		[Tooltip("The name of the attachment to remove.")]
		public StringValue attachmentName;

		/// <summary>
		/// Works on InventoryItem components on the targets themselves, not on a character's
		/// inventory; targets without one are skipped.
		/// </summary>
		protected override void DoAction(CATContext context)
		{
			item.WithTargets(context, delegate (GameObject obj)
			{
				InventoryItem itm = obj.GetComponent<InventoryItem>();

				if(itm == null)
				{
					return;
				}

				// The attachment is matched by name, and the same name is used for every target.
				itm.RemoveAttachment(attachmentName.GetValue(context));
			});
		}

		/// <summary>
		/// Validate this instance.
		/// </summary>
		/// <returns>Returns a list of validation results.</returns>
		public override List<ValidationResult> Validate()
		{
			var list = base.Validate();

			list.AddRange(ValidateField("item"));
			list.AddRange(ValidateField("attachmentName"));
			return list;
		}
	}
}
