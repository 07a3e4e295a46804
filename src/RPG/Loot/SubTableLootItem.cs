/*
 * Loot entry that, when chosen, expands into items drawn from its child weighted tables. For each
 * table it either takes every available entry or rolls a random number of times. Either way, each
 * result goes through GetItems, so nested sub-table entries expand further. All results accumulate
 * in one shared list, which is returned after every table's Deferred has gathered.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Loot
{
	[CATegory("RPG/Loot", 0, 1)]
	[CATAllowSubObjects (typeof(CATAction), typeof(CATCondition), typeof(WeightedLootTable))]
	public class SubTableLootItem : LootTableItem
	{
		[Tooltip("Whether to grant all items or roll for them.")]
		public TableGrantType grantType;

		[Tooltip("If set to roll, the minimum number of rolls per table.")]
		public IntegerValue minRollCount;

		[Tooltip("If set to roll, the maximum number of rolls per table.")]
		public IntegerValue maxRollCount;

		public List<WeightedLootTable> Tables {
			get {
				return FilterChildren<WeightedLootTable> ();
			}
		}

		public override Deferred GetItems (CATContext context)
		{
			List<LootTableItem> itemList = new List<LootTableItem> ();
			List<WeightedLootTable> tables = Tables;
			List<Deferred> dlist = new List<Deferred> ();
			for (int i = 0; i < tables.Count; i++)
			{
				switch (grantType)
				{
				case TableGrantType.AllItems:
					// Every entry whose conditions pass is expanded once, and weights are ignored.
					dlist.Add (tables [i].GetAvailableItems (context).AddCallback (delegate(object res, object[] p) {
						List<LootTableItem> items = res as List<LootTableItem>;
						List<Deferred> idlist = new List<Deferred> ();
						for (int j = 0; j < items.Count; j++)
						{
							idlist.Add(items[j].GetItems(context).AddCallback (delegate(object res2, object[] p2) {
								itemList.AddRange (res2 as List<LootTableItem>);
								return res2;
							}));
						}
						return Deferred.GatherResults(idlist);
					}));
					break;
				case TableGrantType.RollItems:
					// Integer Random.Range excludes the maximum, so min 1 and max 3 rolls once or
					// twice, while equal bounds roll exactly that many times.
					int roll = UnityEngine.Random.Range (minRollCount.GetValue (context), maxRollCount.GetValue (context));
					dlist.Add (tables [i].RollLoot (context, roll).AddCallback (delegate(object res, object[] p) {
						itemList.AddRange (res as List<LootTableItem>);
						return res;
					}));
					break;
				}
			}
			// Returns the shared itemList rather than the gathered results, so the caller gets one
			// flat list of items.
			return Deferred.GatherResults (dlist).AddCallback (delegate(object res, object[] p) {
				return itemList;
			});
		}

		public override List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate ();
			results.AddRange (ValidateField ("minRollCount"));
			results.AddRange (ValidateField ("maxRollCount"));
			return results;
		}
	}
}
