using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using EldeVia.RPG;

namespace EldeVia.RPG.Inventory
{
	/// <summary>
	/// A Condition that determines if an item can be picked up and equipped further in the inventory.
	/// </summary>
	[CATegory("Condition/RPG/Inventory")]
	[CATDescription("True if the item can be picked up by the target.",
		"target: the character to pick the item up.",
		"item: the item to pick up.",
		"evaluationRequirement: how many matches are required.")]
	public class CanPickUpItemCondition : CATCondition
	{
		/// <summary>
		/// The character to pick the item up.
		/// </summary>
		[Tooltip("the character to pick the item up.")]
		public CATarget target;
		/// <summary>
		/// The item to pick up.
		/// </summary>
		[Tooltip("the item to pick up.")]
		public CATarget item;
		/// <summary>
		/// How many of the targets must pass for this to be successful?
		/// </summary>
		[Tooltip("how many matches are required.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		/// <summary>
		/// Each character and placed item pair must pass both the pick-up check and the equip check
		/// to count as a match.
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

				item.WithTargets(context, delegate (GameObject tobj)
				{
					var itm = tobj.GetComponent<PlacedItem>();

					if(itm == null)
					{
						return;
					}

					//First check if they can pick it up. If so, check they can equip it.
					dfrds.Add((itm.CanPickUp(context, obj).AddCallback(delegate (object res, object[] args)
					{
						// A failed pick-up short-circuits, so CanEquip never runs for that pair.
						if(!(bool)res)
						{
							return res;
						}

						// Returns the equip deferred from inside the callback, so the chain takes
						// its result; a null itm.item throws at this point.
						return itm.item.CanEquip(context, mgr.FindAvailableSlot(itm.item));
					})));
				});
			});

			// No valid pairs means false, whatever evaluationRequirement says.
			if(dfrds.Count == 0)
			{
				return Deferred.Succeed(false);
			}

			return Deferred.GatherResults(dfrds).AddCallback(delegate (object result, object[] args)
			{
				var res = result as List<object>;
				int found = 0;

				for(int i = 0; i < res.Count; i++)
				{
					if((bool)res[i])
					{
						++found;
					}
				}

				// The count of passing pairs is weighed against the number of pairs checked.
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
