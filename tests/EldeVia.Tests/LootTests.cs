/*
 * Tests loot tables in four ways: weighted rolls that repeat for a fixed random seed, sub-tables
 * that grant every entry at once, granted items that take slots or stack, and a loot interaction
 * on a dead wolf that pays out once. Entry builds tables from weighted child entries. Generate and
 * Grant run the loot actions against an owner, advance frames and let the assertions read the
 * results back. Generate reads the list stored under "loot" in the owner's ValueHolder.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.VirtualCurrencies;
using EldeVia.Name;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Loot;
using EldeVia.RPG.Progression;
using EldeVia.RPG.Stats;
using Xunit;

namespace EldeVia.Tests
{
	public class LootTests
	{
		/// <summary>
		/// Adds a child entry of type T under the table object and sets its weight. A weight of 0
		/// makes an entry that the tests expect never to be picked.
		/// </summary>
		static T Entry<T>(GameObject table, string name, float weight) where T : LootTableItem
		{
			T entry = Scene.Child<T>(table, name);
			entry.weight.value = weight;
			return entry;
		}

		static List<string> Generate(GenerateLootAction generate, GameObject owner, int seed)
		{
			// The seed is set first, so two calls with the same seed must give the same names in
			// the same order. The step lets the action store its list before it is read back.
			Random.InitState(seed);
			generate.Run(new CATContext(owner));
			StandIn.Step();
			List<string> names = new List<string>();
			foreach (GameObject loot in (List<GameObject>)owner.GetComponent<ValueHolder>()["loot"].GetGenericValue(new CATContext(owner)))
				names.Add(loot.name);
			return names;
		}

		[Fact]
		public void AWeightedTableRollsTheSameLootForTheSameSeed()
		{
			Scene.Start();
			WeightedLootTable table = new GameObject("Table").AddComponent<WeightedLootTable>();
			Entry<LootTableItem>(table.gameObject, "Common", 3f);
			Entry<LootTableItem>(table.gameObject, "Rare", 1f);
			// The weight of 0 is what the DoesNotContain check over all 20 rolls relies on.
			Entry<NullLootItem>(table.gameObject, "Never", 0f);
			GameObject hero = new GameObject("Hero");
			// The value is named "loot" to match the referenceName that storeIn points at on the
			// owner.
			Scene.Child<GameObjectListValueComponent>(hero, "loot");
			hero.AddComponent<ValueHolder>();
			StandIn.Step();

			GenerateLootAction generate = new GameObject("Generate").AddComponent<GenerateLootAction>();
			generate.lootTable.value = table;
			// Weights 3 and 1 give Common an expected 3/4 share, about 15 of 20 rolls against 5
			// for Rare, which the more-Common-than-Rare check relies on.
			generate.minimumRollCount.value = 20;
			generate.storeIn = new ValueReference(CATargetType.Owner) { referenceName = "loot" };
			List<string> first = Generate(generate, hero, 42);
			Assert.Equal(20, first.Count);
			Assert.DoesNotContain("Never", first);
			Assert.True(first.FindAll(n => n == "Common").Count > first.FindAll(n => n == "Rare").Count);
			// Seed 42 again must repeat the list exactly, while seed 7 is expected to give a
			// different list.
			Assert.Equal(first, Generate(generate, hero, 42));
			Assert.NotEqual(first, Generate(generate, hero, 7));
		}

		[Fact]
		public void GrantedLootGivesItemsCurrencyAndExperienceFromItsSubTables()
		{
			InventoryTests.Start(() => new[] { InventoryTests.Item("Sword", InventoryItemType.Weapon) }, typeof(VirtualCurrencyService), typeof(OnePlayer));
			InventoryManager hero = InventoryTests.Character("Hero");
			ProgressionManager progression = hero.gameObject.AddComponent<ProgressionManager>();

			WeightedLootTable table = new GameObject("Table").AddComponent<WeightedLootTable>();
			SubTableLootItem hoard = Entry<SubTableLootItem>(table.gameObject, "Hoard", 1f);
			// AllItems makes the hoard grant every entry of its nested table instead of rolling
			// one, so a single roll brings the sword, the gold and the experience.
			hoard.grantType = TableGrantType.AllItems;
			GameObject hoardTable = Scene.Child<WeightedLootTable>(hoard.gameObject, "Hoard table").gameObject;
			InventoryItemLootItem sword = Entry<InventoryItemLootItem>(hoardTable, "Sword", 1f);
			sword.target = new CATarget(CATargetType.Targeted);
			sword.itemName.value = "Sword";
			VirtualCurrencyLootItem gold = Entry<VirtualCurrencyLootItem>(hoardTable, "Gold", 1f);
			gold.currencyName.value = "gold";
			// With ranges of 10 to 11 and 150 to 151, the asserts expect exactly 10 gold and 150
			// experience.
			gold.minAmount.value = 10;
			gold.maxAmount.value = 11;
			ExperienceLootType experience = Entry<ExperienceLootType>(hoardTable, "Experience", 1f);
			experience.target = new CATarget(CATargetType.Targeted);
			experience.minAmount.value = 150;
			experience.maxAmount.value = 151;
			// The Nothing entry has weight 0, which leaves Hoard as the only possible pick of the
			// outer table.
			Entry<LootTableItem>(table.gameObject, "Nothing", 0f);
			StandIn.Step();

			Grant(table, hero);
			// The weapon is expected in the "Hand" slot.
			Assert.Equal("Sword", hero.GetSlotByName("Hand").Item.name);
			Assert.Equal(10, Conductor.GetConductor().GetLocalServiceByInterface<IVirtualCurrencyService>().GetAmount("gold"));
			Assert.Equal(150, progression.experience);
		}

		/// <summary>A GrantLootAction of one roll of the table to the hero, and the frames it takes.</summary>
		static void Grant(WeightedLootTable table, InventoryManager hero)
		{
			GrantLootAction grant = new GameObject("Grant").AddComponent<GrantLootAction>();
			grant.target = new CATarget(CATargetType.Owner);
			grant.lootTable.value = table;
			// The grant is a single roll, and RunFrames(3) gives it time to finish before the
			// callers read the inventory.
			grant.minimumRollCount.value = 1;
			grant.Run(new CATContext(hero.gameObject));
			StandIn.RunFrames(3);
		}

		[Fact]
		public void LootGrantedInOneFrameTakesASlotPerItemOrStacksOntoItsLike()
		{
			InventoryTests.Start(() => new[] { InventoryTests.Item("Fang", InventoryItemType.Item | InventoryItemType.Stackable), InventoryTests.Item("Amulet", InventoryItemType.Item) });
			InventoryManager hero = InventoryTests.Character("Hero");
			WeightedLootTable table = new GameObject("Table").AddComponent<WeightedLootTable>();
			SubTableLootItem hoard = Entry<SubTableLootItem>(table.gameObject, "Hoard", 1f);
			hoard.grantType = TableGrantType.AllItems;
			GameObject hoardTable = Scene.Child<WeightedLootTable>(hoard.gameObject, "Hoard table").gameObject;
			foreach (string name in new[] { "Fang", "Fang", "Amulet" })
			{
				InventoryItemLootItem item = Entry<InventoryItemLootItem>(hoardTable, name, 1f);
				item.target = new CATarget(CATargetType.Targeted);
				item.itemName.value = name;
				// Each entry grants 2 of its item. The two Fang entries give 4 stackable Fang,
				// which end as one stack in Bag0, while the unstackable Amulet takes Bag1.
				item.count.value = 2;
			}
			StandIn.Step();

			Grant(table, hero);
			Assert.Equal(4, hero.GetSlotByName("Bag0").Item.count);
			Assert.Equal("Amulet", hero.GetSlotByName("Bag1").Item.name);
		}

		[Fact]
		public void ADeadWolfIsLootedOnce()
		{
			Conductor conductor = Scene.Start(typeof(NameService), typeof(VirtualCurrencyService));
			GameObject wolf = new GameObject("Wolf");
			CombatManager combat = wolf.AddComponent<CombatManager>();
			combat.damageApplicationStack = Scene.Child<DamageApplicationStack>(wolf, "Damage");
			FuelStat health = Scene.Child<FuelStat>(wolf, "Health");
			health.value = 5f;
			health.maxValue = new FloatValue(5f);
			wolf.AddComponent<ValueHolder>();
			InteractionManager interactions = wolf.AddComponent<InteractionManager>();
			LootInteraction loot = Scene.Child<LootInteraction>(wolf, "Loot");
			loot.target = new CATarget(CATargetType.Owner);
			// With waitForDeath, HasLootCondition is expected to fail until the wolf has died.
			loot.waitForDeath.value = true;
			loot.minimumRollCount.value = 1;
			loot.maximumRollCount.value = 1;
			WeightedLootTable table = new GameObject("Table").AddComponent<WeightedLootTable>();
			VirtualCurrencyLootItem pelt = Entry<VirtualCurrencyLootItem>(table.gameObject, "Pelt money", 1f);
			pelt.currencyName.value = "gold";
			pelt.minAmount.value = 7;
			// The range of 7 to 8 is expected to yield exactly 7 gold.
			pelt.maxAmount.value = 8;
			loot.lootTable.value = table;
			GameObject hunter = new GameObject("Hunter");
			StandIn.Step();
			HasLootCondition hasLoot = new GameObject("Has loot").AddComponent<HasLootCondition>();
			hasLoot.target = new CATarget(CATargetType.Named, "Wolf");
			// The click context has the wolf as its owner and the hunter as its one target.
			CATContext click = new CATContext(wolf, new List<GameObject> { hunter });
			IVirtualCurrencyService currency = conductor.GetLocalServiceByInterface<IVirtualCurrencyService>();

			Assert.False((bool)hasLoot.Check(click, new List<GameObject>()).result);
			// Damage of 10 against 5 health kills the wolf.
			combat.ApplyDamage(new CATContext(wolf), hunter, 10f, "Arrow", false, false, false, false, 0);
			StandIn.Step();
			Assert.True((bool)hasLoot.Check(click, new List<GameObject>()).result);
			interactions.Interact(click, null);
			StandIn.RunFrames(3);
			Assert.Equal(7, currency.GetAmount("gold"));
			Assert.True(loot.Looted);
			Assert.False((bool)hasLoot.Check(click, new List<GameObject>()).result);
			// A second interaction after looting must leave the gold at 7, so the loot is granted
			// only once.
			interactions.Interact(click, null);
			StandIn.RunFrames(3);
			Assert.Equal(7, currency.GetAmount("gold"));
		}
	}
}
