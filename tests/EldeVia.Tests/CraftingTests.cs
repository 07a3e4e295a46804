/*
 * Exercises crafting, in which a recipe item held in a character's inventory uses up its
 * ingredient items and gives the crafted item after its duration; failure, waiting for completion
 * and a busy recipe are the variations. HerbsPotionsAndARecipe is the item set handed to
 * InventoryTests.Start. Tests index its result as herb, potion and recipe to change the templates
 * before Crafter gives the hero three herbs and the recipe. Recipe<T> builds any crafting action,
 * condition or trigger aimed at the recipe by name, with the owner as crafter, so each one runs
 * against the hero's context.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Crafting;
using EldeVia.RPG.Inventory;
using Xunit;

namespace EldeVia.Tests
{
	public class CraftingTests
	{
		/// <summary>Herbs, potions and a recipe that turns two herbs into a potion in one second.</summary>
		static InventoryItem[] HerbsPotionsAndARecipe()
		{
			InventoryItem herb = InventoryTests.Item("Herb", InventoryItemType.Item | InventoryItemType.Stackable);
			InventoryItem potion = InventoryTests.Item("Potion", InventoryItemType.Item | InventoryItemType.Stackable);
			// made in the scene, where the editor's OnValidate also adds the OnCrafting state, then kept as an asset
			CraftingRecipe recipe = new GameObject("Potion Recipe").AddComponent<CraftingRecipe>();
			// OnValidate is private, hence the NonPublic lookup and an Invoke with no arguments.
			typeof(CraftingRecipe).GetMethod("OnValidate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(recipe, null);
			recipe.itemType = InventoryItemType.Item;
			recipe.craftedItem.value = potion;
			recipe.craftDuration.value = 1f;
			// The ingredient is a Herb child with count 2, so each craft needs and takes two
			// herbs.
			Scene.Child<InventoryItem>(recipe.gameObject, "Herb").count = 2;
			StandIn.MakePrefab(recipe.gameObject);
			// The order is relied on: tests read [0] as the herb and [2] as the recipe.
			return new[] { herb, potion, recipe };
		}

		static InventoryManager Crafter()
		{
			InventoryManager hero = InventoryTests.Character("Hero");
			hero.autoExpandBag = true;
			// Holds the "recipe" value that GetRecipeFromIngredientsAction stores at the Owner.
			hero.gameObject.AddComponent<ValueHolder>();
			StandIn.Step();
			// Three herbs is one more than a craft takes, so the tests expect one herb left after
			// a craft.
			for (int i = 0; i < 3; i++)
				InventoryTests.Run(InventoryTests.Give("Herb"), hero.gameObject);
			InventoryTests.Run(InventoryTests.Give("Potion Recipe"), hero.gameObject);
			return hero;
		}

		static T Recipe<T>(string name) where T : Component
		{
			T part = new GameObject(name).AddComponent<T>();
			// GetField finds public fields only; any T passed here needs a public recipe field,
			// while crafter is set only where it exists.
			typeof(T).GetField("recipe").SetValue(part, new CATarget(CATargetType.Named, "Potion Recipe"));
			FieldInfo crafter = typeof(T).GetField("crafter");
			if (crafter != null)
				crafter.SetValue(part, new CATarget(CATargetType.Owner));
			return part;
		}

		[Fact]
		public void ARecipeTurnsItsIngredientsIntoTheCraftedItemAfterItsDuration()
		{
			InventoryTests.Start(HerbsPotionsAndARecipe, typeof(AudioService));
			InventoryManager hero = Crafter();
			CATContext onHero = new CATContext(hero.gameObject);
			List<bool> canCraft = new List<bool>();
			Recipe<CanCraftTrigger>("Can craft").StartListening(onHero, (trigger, value, targets) => canCraft.Add(value));
			CanCraftCondition can = Recipe<CanCraftCondition>("Can craft now");
			// True at the start, with three herbs and the recipe in the bag.
			Assert.True((bool)can.Check(onHero, new List<GameObject>()).result);

			GetRecipeFromIngredientsAction find = new GameObject("Find").AddComponent<GetRecipeFromIngredientsAction>();
			find.crafter = new CATarget(CATargetType.Owner);
			find.ingredients.value = new List<GameObject> { hero.GetItemByName("Herb").gameObject };
			find.storeIn = new ValueReference(CATargetType.Owner) { referenceName = "recipe" };
			find.Run(onHero);
			Assert.Same(hero.GetItemByName("Potion Recipe"), hero.GetComponent<ValueHolder>()["recipe"].GetGenericValue(onHero));

			CraftItemAction craft = Recipe<CraftItemAction>("Craft");
			// 441000 samples at 44100 Hz make ten-second clips, so at 1.2 seconds the bubbling
			// would still play unless the finished craft stops it.
			AudioClip bubbling = AudioClip.Create("Bubbling", 441000, 1, 44100, false);
			AudioClip done = AudioClip.Create("Done", 441000, 1, 44100, false);
			craft.craftSound.value = bubbling;
			craft.craftSucceedSound.value = done;
			craft.Run(onHero);
			StandIn.Step();
			Assert.True(InventoryTests.Playing(bubbling));
			// 3 − 2 = 1: the herbs are taken when the craft starts, before any potion appears.
			Assert.Equal(1, hero.GetItemCount("Herb"));
			Assert.Equal("OnCrafting", hero.GetItemByName("Potion Recipe").CurrentState.name);
			Assert.False(hero.HasItem("Potion"));
			StandIn.RunSeconds(1.2f);
			Assert.Equal(1, hero.GetItemCount("Potion"));
			Assert.False(InventoryTests.Playing(bubbling));
			Assert.True(InventoryTests.Playing(done));
			Assert.False(hero.HasItem("Potion Recipe"));
			// The recipe is used up, so crafting is no longer possible and the trigger records the
			// change from true to false.
			Assert.False((bool)can.Check(onHero, new List<GameObject>()).result);
			Assert.Equal(new[] { true, false }, canCraft);
		}

		[Fact]
		public void ACraftFailsWhenToldWithinItsDurationOrWaitsToBeCompleted()
		{
			InventoryItem[] items = InventoryTests.Start(HerbsPotionsAndARecipe);
			CraftingRecipe template = (CraftingRecipe)items[2];
			// The template is changed before Crafter, so the copy the hero receives already allows
			// failure and is kept after a craft.
			template.allowFailure.value = true;
			template.destroyAfterCraft.value = false;
			InventoryManager hero = Crafter();
			// A fourth herb makes enough for two crafts of two each.
			InventoryTests.Run(InventoryTests.Give("Herb"), hero.gameObject);
			CATContext onHero = new CATContext(hero.gameObject);

			CraftItemAction craft = Recipe<CraftItemAction>("Craft");
			craft.Run(onHero);
			// The fail comes at 0.5 seconds, inside the 1-second duration.
			StandIn.RunSeconds(0.5f);
			Recipe<FailCraftAction>("Fail").Run(onHero);
			StandIn.RunSeconds(1f);
			Assert.False(hero.HasItem("Potion"));
			// 4 − 2 = 2: a failed craft does not give the herbs back.
			Assert.Equal(2, hero.GetItemCount("Herb"));
			CraftingRecipe recipe = (CraftingRecipe)hero.GetItemByName("Potion Recipe");
			Assert.Equal("OnEquip", recipe.CurrentState.name);

			// Set on the hero's own copy of the recipe, not on the template.
			recipe.waitForComplete.value = true;
			craft.Run(onHero);
			// Two seconds is well past the duration; with waitForComplete no potion comes until
			// the craft is completed.
			StandIn.RunSeconds(2f);
			Assert.False(hero.HasItem("Potion"));
			Recipe<CompleteCraftAction>("Complete").Run(onHero);
			StandIn.RunFrames(3);
			Assert.Equal(1, hero.GetItemCount("Potion"));
			// The last two herbs were taken for this second craft.
			Assert.Equal(0, hero.GetItemCount("Herb"));
		}

		[Fact]
		public void ACraftAskedWhileTheRecipeIsInItsCraftingStateKeepsTheHerbsAndTheRecipeCraftsLater()
		{
			InventoryTests.Start(HerbsPotionsAndARecipe);
			InventoryManager hero = Crafter();
			CATContext onHero = new CATContext(hero.gameObject);
			CraftingRecipe recipe = (CraftingRecipe)hero.GetItemByName("Potion Recipe");
			recipe.ChangeState("OnCrafting", onHero);
			StandIn.Step();
			// Craft refuses while the recipe is already in OnCrafting, and the three herbs stay
			// untouched.
			Assert.False((bool)recipe.Craft(onHero, hero).result);
			Assert.Equal(3, hero.GetItemCount("Herb"));

			recipe.ChangeState("OnEquip", onHero);
			StandIn.Step();
			Recipe<CraftItemAction>("Craft").Run(onHero);
			StandIn.RunSeconds(1.2f);
			Assert.Equal(1, hero.GetItemCount("Potion"));
		}

		[Fact]
		public void HerbsThatDoNotStackAreAllUsedAndTheCraftGivesItsCount()
		{
			InventoryItem[] items = InventoryTests.Start(HerbsPotionsAndARecipe);
			// Herbs stop stacking, so each one given is a separate item.
			items[0].itemType = InventoryItemType.Item;
			((CraftingRecipe)items[2]).craftCount.value = 4;
			InventoryManager hero = Crafter();
			Recipe<CraftItemAction>("Craft").Run(new CATContext(hero.gameObject));
			StandIn.RunSeconds(1.2f);
			// 3 − 2 = 1 herb left, and craftCount makes the single craft give 4 potions.
			Assert.Equal(1, hero.GetItemCount("Herb"));
			Assert.Equal(4, hero.GetItemCount("Potion"));
		}

		[Fact]
		public void ARecipeFoundInAGridWithAnEmptyCellStopsWaitingWhenItFails()
		{
			InventoryItem[] items = InventoryTests.Start(HerbsPotionsAndARecipe);
			CraftingRecipe template = (CraftingRecipe)items[2];
			template.allowFailure.value = true;
			template.waitForComplete.value = true;
			InventoryManager hero = Crafter();
			CATContext onHero = new CATContext(hero.gameObject);
			GetRecipeFromIngredientsAction find = new GameObject("Find").AddComponent<GetRecipeFromIngredientsAction>();
			find.crafter = new CATarget(CATargetType.Owner);
			// The empty cell has no inventory item; the recipe is still found from the herb beside
			// it.
			find.ingredients.value = new List<GameObject> { new GameObject("Empty cell"), hero.GetItemByName("Herb").gameObject };
			find.storeIn = new ValueReference(CATargetType.Owner) { referenceName = "recipe" };
			find.Run(onHero);
			CraftingRecipe recipe = (CraftingRecipe)hero.GetItemByName("Potion Recipe");
			Assert.Same(recipe, hero.GetComponent<ValueHolder>()["recipe"].GetGenericValue(onHero));

			Recipe<CraftItemAction>("Craft").Run(onHero);
			// 1.5 seconds is past the duration, but waitForComplete holds the recipe in its
			// crafting state.
			StandIn.RunSeconds(1.5f);
			Recipe<FailCraftAction>("Fail").Run(onHero);
			StandIn.RunFrames(3);
			// The fail ends the wait: the recipe returns to OnEquip and no potion is given.
			Assert.Equal("OnEquip", recipe.CurrentState.name);
			Assert.False(hero.HasItem("Potion"));
		}
	}
}
