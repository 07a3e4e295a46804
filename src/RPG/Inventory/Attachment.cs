using System.Collections.Generic;
using EldeVia.AssetBundles;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// A component whose child actions run on attach and stop on detach, and whose child conditions
	/// decide whether it may attach.
	/// </summary>
	[CATAllowSubObjects(typeof(CATAction), typeof(CATCondition))]
	[CATegory("RPG/Inventory")]
	public class Attachment : CATComponent
	{
		/// <summary>
		/// The reference to the bundled item's data.
		/// </summary>
		public BundledItemReference bundledItem { get; set; }
		/// <summary>
		/// The type of this attachment.
		/// </summary>
		[Tooltip("The type of this attachment.")]
		public AttachmentType attachmentType;
		/// <summary>
		/// Prefix or Suffix attachments will have to modify the name they are attached to.
		/// </summary>
		[Tooltip("For Prefix or Suffix attachments, this will be added to the item name they are attached to.")]
		public LocalizedValue nameModifier;
		/// <summary>
		/// If the attachment has a description, it will have to be appended onto the item's own.
		/// </summary>
		[Tooltip("This will be added to the description of the item it is attached to.")]
		public LocalizedValue descriptionModifier;
		/// <summary>
		/// How many conditions must pass for the attachment to be allowed.
		/// </summary>
		[Tooltip("How many conditions must be true in order to allow attachment.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
		/// <summary>
		/// Gets the actions owned by this item.
		/// </summary>
		/// <value>The actions.</value>
		public List<CATAction> Actions
		{
			// Rebuilt from the children on every read, so add or remove children rather than
			// keeping the list.
			get
			{
				return FilterChildren<CATAction>();
			}
		}
		/// <summary>
		/// Gets the conditions.
		/// </summary>
		/// <value>The conditions.</value>
		public List<CATCondition> Conditions
		{
			get
			{
				return FilterChildren<CATCondition>();
			}
		}

		/// <summary>
		/// The GameObject carrying the nearest InventoryManager above this one, or null when the
		/// attachment is not inside an inventory.
		/// </summary>
		public GameObject Owner
		{
			get
			{
				var inv = GetComponentInParent<InventoryManager>();
				if(inv == null)
				{
					return null;
				}

				return inv.gameObject;
			}
		}

		public InventoryItem Item
		{
			get
			{
				var item = GetComponentInParent<InventoryItem>();

				return item;
			}
		}

		/// <summary>
		/// Checks if the specified target can add this attachment.
		/// </summary>
		/// <returns>True if the target passes all the conditions.</returns>
		/// <param name="context">The context of this attachment check.</param>
		/// <param name="target">The target to check this attachment against.</param>
		public Deferred CanAttach(CATContext context, GameObject target)
		{
			// Fails at once for non-items and for socket attachments on an item whose sockets are
			// already full (Sockets.Count >= socketCount).
			var item = target.GetComponent<InventoryItem>();
			if(item == null)
			{
				return Deferred.Succeed(false);
			}

			if(attachmentType == AttachmentType.Socket && item.Sockets.Count >= item.socketCount)
			{
				return Deferred.Succeed(false);
			}

			// Conditions run with this attachment as the context object and the candidate item as
			// the only target.
			context = new CATContext(context, gameObject, new List<GameObject> { target });
			return CheckConditions(Conditions, context, new List<GameObject>(), evaluationRequirement);
		}

		/// <summary>
		/// Adds this attachment to the specified target.
		/// </summary>
		/// <param name="target">The target to attach to.</param>
		public Deferred Attach(CATContext context, GameObject target)
		{
			// Actions use the parent item as the context object when there is one, otherwise the
			// attachment itself.
			var item = GetComponentInParent<InventoryItem>();
			GameObject itemGo = gameObject;

			if(item != null)
			{
				itemGo = item.gameObject;
			}

			context = new CATContext(context, itemGo, new List<GameObject> { target });
			return RunActions(Actions, context);
		}

		/// <summary>
		/// Removes this attachment from its item.
		/// </summary>
		public void Detach()
		{
			StopTheseActions(Actions);
		}

		/// <summary>
		/// A Prefix puts the modifier before the name and a Suffix puts it after, e.g. "Sharp " +
		/// "Sword"; any other type returns the name unchanged.
		/// </summary>
		public string ModifyName(CATContext context, string name)
		{
			if(attachmentType == AttachmentType.Prefix)
			{
				return nameModifier.GetValue(context) + name;
			}
			else if(attachmentType == AttachmentType.Suffix)
			{
				return name + nameModifier.GetValue(context);
			}

			return name;
		}

		public string ModifyDescription(CATContext context, string desc)
		{
			// The description modifier is appended for every attachment type, with no separator
			// added.
			return desc + descriptionModifier.GetValue(context);
		}
	}
}
