/*
 * Loot table entry that takes up weight but yields no items when chosen, so a roll that lands on
 * it adds nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;

namespace EldeVia.RPG.Loot
{
	[CATegory("RPG/Loot", 0, 1)]
	public class NullLootItem : LootTableItem
	{
		public override Deferred GetItems (CATContext context)
		{
			List<LootTableItem> items = new List<LootTableItem> ();
			return Deferred.Succeed (items);
		}
	}
}
