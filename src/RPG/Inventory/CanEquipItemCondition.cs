using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using EldeVia.RPG;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// A Condition that determines if an item can be equipped further in the inventory.
	/// </summary>
	[CATegory("Condition/RPG/Inventory")]
	[CATDescription("True if the item can be equipped by the target.",
		"target: the character to equip on.",
		"item: the item to check.",
		"evaluationRequirement: how many matches are required.")]
	public class CanEquipItemCondition : CATCondition
	{
		/// <summary>
		/// The character to equip the item.
		/// </summary>
		[Tooltip("the character to equip on.")]
		public CATarget target;
		/// <summary>
		/// The item to check.
		/// </summary>
		[Tooltip("the item to check.")]
		public CATarget item;
		/// <summary>
		/// How many of the targets must pass for this to be successful?
		/// </summary>
		[Tooltip("how many matches are required.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		/// <summary>
		/// Collects one CanEquip check for every character and item pair in which both components
		/// are present.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			var dfrds = new List<Deferred>();

			target.WithTargets(context, delegate (GameObject obj)
			{
				var mgr = obj.GetComponent<InventoryManager>();

				if(mgr == null)
				{
					return;
				}

				item.WithTargets(context, delegate (GameObject iobj)
				{
					var itm = iobj.GetComponent<InventoryItem>();

					if(itm == null)
					{
						return;
					}

					// Equipping is tested against the slot the manager would choose for this item;
					// with none free, the answer is no.
					var slot = mgr.FindAvailableSlot(itm);
					dfrds.Add(slot == null ? Deferred.Succeed(false) : itm.CanEquip(context, slot));
				});
			});

			// No valid pairs means false, whatever evaluationRequirement says.
			if(dfrds.Count == 0)
			{
				return Deferred.Succeed(false);
			}

			return Deferred.GatherResults(dfrds).AddCallback(delegate (object result, object[] args)
			{
				// The result is cast without a null check, and each entry is unboxed as bool.
				var res = result as List<object>;
				int found = 0;

				for(int i = 0; i < res.Count; i++)
				{
					if((bool)res[i])
					{
						++found;
					}
				}

				// found is compared with the number of valid pairs, not the number of configured
				// targets.
				return EvaluationUtilities.Evaluate(evaluationRequirement, found, res.Count);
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
			return list;
		}
	}
}
