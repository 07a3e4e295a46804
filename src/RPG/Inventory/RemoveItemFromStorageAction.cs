using System;
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Yield action: only the first character and the first storage object are used, and it waits
	/// for the storage interaction before removing anything.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Removes an item from target's inventory.",
		"target: The Character to add the item to.",
		"storage: The storage object to remove the item from.",
		"item: The item to remove.")]
	public class RemoveItemFromStorageAction : CATYieldAction
	{
		/// <summary>
		/// The Character to add the item to.
		/// </summary>
		[Tooltip("The Character to add the item to.")]
		public CATarget target;
		/// <summary>
		/// The storage object to remove the item from.
		/// </summary>
		[Tooltip("The storage object to remove the item from.")]
		public CATarget storage;
		/// <summary>
		/// The name of the item to remove.
		/// </summary>
		[Tooltip("The item to remove.")]
		public CATarget item;

		protected override IEnumerator DoAction(CATContext context)
		{
			// Any missing piece (character, storage, InteractionManager or interaction result)
			// ends the action quietly with no log.
			GameObject tgt = target.First(context);

			if(tgt == null)
			{
				yield break;
			}

			GameObject sto = storage.First(context);

			if(sto == null)
			{
				yield break;
			}

			var iman = sto.GetComponent<InteractionManager>();

			if(iman == null)
			{
				yield break;
			}

			// The interaction is fetched asynchronously, so its result is read only after the
			// deferred has been yielded.
			Deferred dfrd = iman.GetInteraction<StorageInteraction>(context);
			
			yield return dfrd;

			if(dfrd.result == null)
			{
				yield break;
			}

			StorageInteraction mi = dfrd.result as StorageInteraction;
			
			// Every item target is removed from the same storage into the same character; targets
			// without an InventoryItem are skipped.
			item.WithTargets(context, delegate (GameObject obj)
			{
				var inven = obj.GetComponent<InventoryItem>();

				if(inven == null)
				{
					return;
				}

				mi.RemoveFromStorage(context, inven, tgt, sto);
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
			list.AddRange(ValidateField("storage"));
			list.AddRange(ValidateField("item"));
			return list;
		}
	}
}
