using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// Action that causes a character to use an item in their armory.
	/// </summary>
	[CATegory("Action/RPG/Inventory")]
	[CATDescription("Use an item on a target.",
		"target: The Character who owns the item.",
		"item: The item to use.",
		"useTarget: The target to use the item on.")]
	public class UseItemAction : CATInstantAction
	{
		/// <summary>
		/// The Character to have use the item.
		/// </summary>
		[Tooltip("The Character who owns the item.")]
		public CATarget target;
		/// <summary>
		/// The item to use.
		/// </summary>
		[Tooltip("The item to use.")]
		public CATarget item;
		/// <summary>
		/// The target of the item's use.
		/// </summary>
		[Tooltip("The target to use the item on.")]
		public CATarget useTarget;
		
		/// <summary>
		/// The use context is built once from useTarget, before the loops, so every item is used on
		/// the same targets.
		/// </summary>
		protected override void DoAction(CATContext context)
		{
			var newContext = new CATContext(context, useTarget.GetTargets(context));

			target.WithTargets(context, delegate (GameObject obj)
			{
				var mgr = obj.GetComponent<InventoryManager>();

				if(mgr == null)
				{
					return;
				}

				// Items are not checked against this character's inventory; mgr only gates whether
				// the item loop runs at all.
				item.WithTargets(context, delegate (GameObject go)
				{
					var itm = go.GetComponent<InventoryItem>();
					if(itm == null)
					{
						return;
					}

					itm.Use(newContext);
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
			list.AddRange(ValidateField("useTarget"));
			return list;
		}
	}
}
