/*
 * Tests a merchant that sells a sword priced at 30 gold when the buyer can pay, refuses when the
 * buyer cannot, and buys the sword back at its discount unless it is set to sell only. Trade puts
 * the first sword of the holder in the global "ware" value. It then runs a buy or sell action
 * owned by the player, aimed at the object named "Merchant", with the item read through that
 * global.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.VirtualCurrencies;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.NPCs;
using Xunit;

namespace EldeVia.Tests
{
	public class MerchantTests
	{
		/// <summary>The player's trade with the merchant of the first sword in the holder's inventory.</summary>
		static void Trade<T>(InventoryManager player, InventoryManager holder) where T : CATAction
		{
			// Buys pass the merchant as the holder, and sells pass the hero, because the sword
			// being sold is the hero's.
			ValueHolder.Globals["ware"] = new GameObjectValue(holder.GetItemsByName("Sword")[0].gameObject);
			T trade = Scene.Child<T>(player.gameObject, typeof(T).Name);
			// The fields are set by reflection because both action types have fields named target,
			// merchant and item.
			typeof(T).GetField("target").SetValue(trade, new CATarget(CATargetType.Owner));
			typeof(T).GetField("merchant").SetValue(trade, new CATarget(CATargetType.Named, "Merchant"));
			typeof(T).GetField("item").SetValue(trade, new CATarget(CATargetType.Global) { referenceName = "ware" });
			InventoryTests.Run(trade, player.gameObject);
		}

		[Fact]
		public void AMerchantSellsWhatCanBePaidForAndBuysBackAtItsDiscount()
		{
			InventoryTests.Start(() =>
			{
				InventoryItem sword = InventoryTests.Item("Sword", InventoryItemType.Weapon);
				Price price = sword.gameObject.AddComponent<Price>();
				price.currencyName.value = "gold";
				price.amount = new IntegerValue(30);
				return new[] { sword };
			}, typeof(VirtualCurrencyService));
			IVirtualCurrencyService gold = Conductor.GetConductor().GetLocalServiceByInterface<IVirtualCurrencyService>();
			InventoryManager merchant = InventoryTests.Character("Merchant");
			merchant.gameObject.AddComponent<InteractionManager>();
			MerchantInteraction shop = Scene.Child<MerchantInteraction>(merchant.gameObject, "Shop");
			// The merchant holds two swords, and each sale moves one of them from the merchant's
			// inventory to the hero's.
			shop.limitQuantity = new BoolValue(true);
			shop.sellBoughtItems = new BoolValue(true);
			shop.buyDiscount = new FloatValue(0.5f);
			shop.windowPrefab.value = StandIn.NewPrefab("Shop window");
			InventoryManager hero = InventoryTests.Character("Hero");
			StandIn.RunFrames(3);
			InventoryTests.Run(InventoryTests.Give("Sword"), merchant.gameObject);
			InventoryTests.Run(InventoryTests.Give("Sword"), merchant.gameObject);
			// With 40 gold and a price of 30, the first buy leaves 10 gold, and the second buy
			// needs 30 and fails.
			gold.GrantAmount("gold", 40);

			shop.Interact(new CATContext(hero.gameObject));
			StandIn.Step();
			Assert.NotNull(GameObject.Find("Shop window(Clone)"));

			Trade<BuyItemFromMerchantAction>(hero, merchant);
			Assert.Single(hero.GetItemsByName("Sword"));
			Assert.Single(merchant.GetItemsByName("Sword"));
			Assert.Equal(10, gold.GetAmount("gold"));
			// 10 gold does not pay for the second sword.
			Trade<BuyItemFromMerchantAction>(hero, merchant);
			Assert.Single(hero.GetItemsByName("Sword"));
			Assert.Single(merchant.GetItemsByName("Sword"));
			Assert.Equal(10, gold.GetAmount("gold"));

			// A seller-only merchant does not buy.
			shop.sellerOnly.value = true;
			Trade<SellItemToMerchantAction>(hero, hero);
			Assert.Single(hero.GetItemsByName("Sword"));
			shop.sellerOnly.value = false;
			Trade<SellItemToMerchantAction>(hero, hero);
			Assert.Empty(hero.GetItemsByName("Sword"));
			Assert.Equal(2, merchant.GetItemsByName("Sword").Count);
			// Selling at a buyDiscount of 0.5 on a price of 30 returns 15, so 10 + 15 = 25, and
			// the merchant is back to 2 swords.
			Assert.Equal(25, gold.GetAmount("gold"));
		}
	}
}
