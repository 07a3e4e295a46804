/*
 * Weighted table of child loot entries. GetAvailableItems evaluates each entry's conditions and
 * keeps the ones that pass, in child order. RollLoot then draws count times against the summed
 * weight of those entries, expands each drawn entry through GetItems, and resolves to the combined
 * item list once all expansions finish.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Loot
{
	[CATegory("RPG/Loot", 0, 1)]
	[CATAllowSubObjects (typeof(LootTableItem))]
	public class WeightedLootTable : CATComponent
	{
		public List<LootTableItem> Items {
			get {
				return FilterChildren<LootTableItem> ();
			}
		}

		/// <summary>
		/// Sums the weights of all child entries, available or not; the overload below sums only
		/// the list it is given.
		/// </summary>
		public float GetTotalWeight (CATContext context)
		{
			List<LootTableItem> items = Items;
			float weight = 0;
			for (int i = 0; i < items.Count; i++)
			{
				weight += items [i].weight.GetValue (context);
			}
			return weight;
		}

		public float GetTotalWeight (CATContext context, List<LootTableItem> items)
		{
			float weight = 0;
			for (int i = 0; i < items.Count; i++)
			{
				weight += items [i].weight.GetValue (context);
			}
			return weight;
		}

		public Deferred GetAvailableItems (CATContext context)
		{
			List<LootTableItem> items = Items;
			List<Deferred> dlist = new List<Deferred> ();
			for (int i = 0; i < items.Count; i++)
			{
				dlist.Add (items [i].CanLoot (context));
			}
			return Deferred.GatherResults (dlist).AddCallback (delegate(object res, object[] p) {
				List<object> results = res as List<object>;
				List<LootTableItem> available = new List<LootTableItem> ();
				for (int i = 0; i < results.Count; i++)
				{
					// results[i] is paired with items[i], relying on the gathered results keeping
					// the order of the CanLoot calls.
					if ((bool)results [i])
					{
						available.Add (items [i]);
					}
				}
				return available;
			});
		}

		public Deferred RollLoot (CATContext context, int count)
		{
			return GetAvailableItems (context).AddCallback (delegate(object res, object[] p) {
				List<LootTableItem> items = res as List<LootTableItem>;
				List<LootTableItem> loot = new List<LootTableItem> ();
				List<Deferred> dlist = new List<Deferred> ();
				float w = GetTotalWeight (context, items);
				// If no entry is available, w is zero and the inner loop has nothing to walk, so
				// every draw adds nothing and the result is an empty list.
				while (count > 0)
				{
					// Walks the cumulative weights. With weights 2, 3 and 5 (total 10), a roll of
					// 4 passes the first entry (4 > 2, leaving 2) and lands in the second (2 <=
					// 3).
					float roll = UnityEngine.Random.Range (0, w);
					for (int i = 0; i < items.Count; i++)
					{
						float weight = items [i].weight.GetValue (context);
						if (roll <= weight)
						{
							dlist.Add (items [i].GetItems (context).AddCallback (delegate(object res2, object[] p2) {
								loot.AddRange (res2 as List<LootTableItem>);
								return res2;
							}));
							break;
						}
						roll -= weight;
					}
					count--;
				}
				return Deferred.GatherResults (dlist).AddCallback (delegate(object res2, object[] p2) {
					return loot;
				});
			});
		}
	}

	[System.Serializable]
	public class WeightedLootTableValue : CATValue<WeightedLootTable>
	{
	}
}
