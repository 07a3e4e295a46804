/*
 * Exercises the inventory system through its CAT actions, conditions, triggers and interactions,
 * each Fact building its own scene from the static helpers here. Start creates a Conductor with
 * name, local storage and inventory services plus any extra service types, builds the item
 * templates through a callback and lists them on the InventoryService, then waits for the
 * Conductor to start. Character builds an owner with a weapon hand and two bags whose inventory is
 * saved under the owner's name. Run executes an action for an owner and then advances three
 * frames, so the asserts that follow see deferred work finished. Restart sets the saved files
 * aside, runs a fresh start and copies them back, and the characters rebuilt afterwards load their
 * inventories from those files.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.Storage;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Interactions;
using Xunit;

namespace EldeVia.Tests
{
	public class InventoryTests
	{
		/// <summary>An item template as a designer makes it: the editor's OnValidate adds its OnEquip, OnUse and Default states.</summary>
		internal static InventoryItem Item(string name, InventoryItemType type)
		{
			InventoryItem item = StandIn.NewPrefab(name).AddComponent<InventoryItem>();
			item.itemType = type;
			// OnValidate is non-public, so it is reached through reflection with NonPublic and
			// Instance flags; if GetMethod found nothing it would return null and the Invoke call
			// would throw, failing the test during setup. itemType is assigned before this call.
			typeof(InventoryItem).GetMethod("OnValidate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, null);
			return item;
		}

		/// <summary>
		/// Names such as "OnEquip" or "OnUse" select the item's state child; Transform.Find returns
		/// null for an unknown name, so reading gameObject from it then throws.
		/// </summary>
		internal static GameObject ItemState(InventoryItem item, string state)
		{
			return item.transform.Find(state).gameObject;
		}

		/// <summary>A character whose inventory (saved under its name) has a weapon hand and two bags.</summary>
		internal static InventoryManager Character(string name)
		{
			GameObject go = new GameObject(name);
			// The hand takes weapons only and attaches equipped models to the owner itself, which
			// is why the sword's model is later found as a direct child of the character.
			Slot(go, "Hand", EquipSlotType.RightHand, InventoryItemType.Weapon).attachPoint = new CATarget(CATargetType.Owner);
			// Both bags accept every item type, so a weapon can only be kept out of a bag by a
			// condition on the item, as the sword's OnEquip condition does.
			Slot(go, "Bag0", EquipSlotType.Bag, InventoryItemType.All);
			Slot(go, "Bag1", EquipSlotType.Bag, InventoryItemType.All);
			InventoryManager inventory = go.AddComponent<InventoryManager>();
			// With auto-stacking on, a second stackable potion joins the first one's slot, so two
			// gives leave Bag0 with a count of 2 rather than filling both bags.
			inventory.autoStackStackables = true;
			inventory.storageLevel = StorageLevel.Global;
			// A global storage level keyed by the character's name lets a character rebuilt under
			// the same name after Restart read the inventory that was saved before it.
			inventory.storageKey = name;
			return inventory;
		}

		static EquipSlot Slot(GameObject owner, string name, EquipSlotType type, InventoryItemType allowed)
		{
			// The slot object's name is what GetSlotByName, the move action's source and
			// destination names and Named slot targets match against.
			EquipSlot slot = Scene.Child<EquipSlot>(owner, name);
			slot.slotType = type;
			slot.allowedItemTypes = allowed;
			return slot;
		}

		/// <summary>The Conductor with storage, names and an inventory service that lists the items, set before it starts.</summary>
		internal static InventoryItem[] Start(System.Func<InventoryItem[]> items, params System.Type[] more)
		{
			// The three base services come first and the extra types are appended after them; each
			// gets a child object of its own under the Conductor, named after its type.
			List<System.Type> services = new List<System.Type> { typeof(NameService), typeof(LocalStorageService), typeof(InventoryService) };
			services.AddRange(more);
			Conductor conductor = Scene.NewConductor();
			foreach (System.Type type in services)
			{
				GameObject child = new GameObject(type.Name);
				child.transform.SetParent(conductor.transform, false);
				child.AddComponent(type);
			}
			// The callback runs only after the service objects exist, which lets SwordAndRuby find
			// the InventoryService and register an attachment on it.
			InventoryItem[] made = items();
			conductor.GetComponentInChildren<InventoryService>().availableItems.AddRange(made);
			// The test fails here if the Conductor has not started within RunUntil's limit of 10.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			return made;
		}

		/// <summary>A restart: everything is gone but the saved files, and the game starts again.</summary>
		internal static void Restart(System.Action start)
		{
			// A GUID in "N" format is 32 hex digits without dashes, giving a fresh folder under
			// the system temp path for the kept files.
			string kept = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
			// The snapshot is taken before start runs, so it holds what was saved during the run
			// before the restart.
			Copy(StandIn.DataPath, kept);
			start();
			// File.Copy is called without overwrite, so this needs the data path to hold none of
			// the kept file paths once start has run; an existing file would raise an IOException.
			Copy(kept, StandIn.DataPath);
			System.IO.Directory.Delete(kept, true);
		}

		static void Copy(string from, string to)
		{
			// Every file in every subfolder is copied, and the relative path keeps the layout:
			// from/a/b.json becomes to/a/b.json, with its folder made first if missing.
			foreach (string file in System.IO.Directory.GetFiles(from, "*", System.IO.SearchOption.AllDirectories))
			{
				string target = System.IO.Path.Combine(to, System.IO.Path.GetRelativePath(from, file));
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
				System.IO.File.Copy(file, target);
			}
		}

		/// <summary>Whether the audio service plays the clip now.</summary>
		internal static bool Playing(AudioClip clip)
		{
			// This needs an AudioService under the Conductor; without one GetComponentInChildren
			// returns null and the call throws. A source counts only when it holds this exact clip
			// and is playing, so no sources at all gives false.
			foreach (AudioSource source in Conductor.GetConductor().GetComponentInChildren<AudioService>().GetComponentsInChildren<AudioSource>())
				if (source.clip == clip && source.isPlaying)
					return true;
			return false;
		}

		internal static void Run(CATAction action, GameObject owner)
		{
			action.Run(new CATContext(owner));
			// Three frames let actions that finish over later frames complete before the caller
			// asserts.
			StandIn.RunFrames(3);
		}

		internal static GiveItemAction Give(string itemName)
		{
			GiveItemAction give = new GameObject("Give " + itemName).AddComponent<GiveItemAction>();
			// The Owner target makes the item go to whichever object Run is given, so one Give
			// action serves any character.
			give.target = new CATarget(CATargetType.Owner);
			give.itemName.value = itemName;
			return give;
		}

		internal static bool Check(CATCondition condition, GameObject owner)
		{
			// The condition is checked with an empty target list, and its result must be a boxed
			// bool or the cast throws InvalidCastException.
			return (bool)condition.Check(new CATContext(owner), new List<GameObject>()).result;
		}

		/// <summary>A sword that may only be equipped in a right hand, and a stackable potion.</summary>
		static InventoryItem[] SwordAndPotion()
		{
			InventoryItem sword = Item("Sword", InventoryItemType.Weapon);
			sword.equipPrefab = StandIn.NewPrefab("SwordModel");
			// The condition sits on the sword's OnEquip state and reads the local reference
			// "slot", so equipping is allowed only where that slot is a RightHand: Hand passes,
			// Bag0 and Bag1 do not.
			SlotTypeCondition onlyInHand = Scene.Child<SlotTypeCondition>(ItemState(sword, "OnEquip"), "Only in a hand");
			onlyInHand.slot = new CATarget(CATargetType.Local) { referenceName = "slot" };
			onlyInHand.type = EquipSlotType.RightHand;
			// The potion's flags combine Item and Stackable, which is what lets auto-stacking
			// merge it.
			return new[] { sword, Item("Potion", InventoryItemType.Item | InventoryItemType.Stackable) };
		}

		[Fact]
		public void ItemsAreGivenStackedEquippedMovedAndTakenOutAgain()
		{
			InventoryItem[] items = Start(SwordAndPotion);
			InventoryManager hero = Character("Hero");
			// Bag0 gets two Say actions, the second of type Stop; the later asserts show "packed"
			// while the potion sits in Bag0 and "unpacked" once it has left.
			DialogueTests.Say(hero.GetSlotByName("Bag0").gameObject, "packed");
			DialogueTests.Say(hero.GetSlotByName("Bag0").gameObject, "unpacked", CATActionType.Stop);
			StandIn.Step();
			int changes = 0;
			// Each inventory change raises one OnInventoryChanged event; the stacked second potion
			// raises one as well, so three gives count 3.
			hero.Subscribe("OnInventoryChanged", evt => changes++);

			Run(Give("Potion"), hero.gameObject);
			Run(Give("Potion"), hero.gameObject);
			Run(Give("Sword"), hero.gameObject);
			// Trace: potion one goes to Bag0, potion two stacks onto it (count 2), and the sword
			// goes to Hand because its OnEquip condition rejects both bags.
			Assert.Equal(2, hero.GetSlotByName("Bag0").Item.count);
			Assert.Equal("Sword", hero.GetSlotByName("Hand").Item.name);
			// Unity names an instantiated copy "SwordModel(Clone)"; it sits under the hero because
			// the hand's attach point is the owner.
			Assert.NotNull(hero.transform.Find("SwordModel(Clone)"));
			Assert.Equal(3, changes);

			HaveItemQuantityCondition twoPotions = new GameObject("Two potions").AddComponent<HaveItemQuantityCondition>();
			twoPotions.target = new CATarget(CATargetType.Owner);
			twoPotions.itemName.value = "Potion";
			twoPotions.quantity.value = 2;
			// With Equal, the condition holds for exactly two potions; after one is drunk below it
			// turns false.
			twoPotions.comparison = ComparisonType.Equal;
			Assert.True(Check(twoPotions, hero.gameObject));

			// the sword refuses a bag; the potion moves to the other bag
			MoveItemAction toBag = new GameObject("To bag").AddComponent<MoveItemAction>();
			toBag.target = new CATarget(CATargetType.Owner);
			toBag.sourceName.value = "Hand";
			toBag.destinationName.value = "Bag1";
			// The sword's OnEquip condition refuses Bag1, so the move fails and the sword stays in
			// Hand.
			Run(toBag, hero.gameObject);
			Assert.Equal("Sword", hero.GetSlotByName("Hand").Item.name);
			// The same action is reused with only its source changed, so the potion now goes from
			// Bag0 to Bag1.
			toBag.sourceName.value = "Bag0";
			Assert.Equal("packed", DialogueTests.Said());
			Run(toBag, hero.gameObject);
			Assert.Equal("Potion", hero.GetSlotByName("Bag1").Item.name);
			Assert.Equal("unpacked", DialogueTests.Said());
			// the potion cannot swap with the sword, which refuses a bag, while a bag is free
			Deferred swap = hero.MoveItem(hero.GetSlotByName("Bag1"), hero.GetSlotByName("Hand"));
			StandIn.RunFrames(5);
			Assert.Equal(false, swap.result);
			Assert.Equal("Sword", hero.GetSlotByName("Hand").Item.name);
			// nor with both bags full
			hero.AddItem(Item("Stone", InventoryItemType.Item), null, true);
			swap = hero.MoveItem(hero.GetSlotByName("Bag1"), hero.GetSlotByName("Hand"));
			StandIn.RunFrames(3);
			Assert.Equal(false, swap.result);
			Assert.Equal("Sword", hero.GetSlotByName("Hand").Item.name);
			// nor when the free hand that the sword would fall back to refuses it too
			EquipSlot spare = Slot(hero.gameObject, "Spare hand", EquipSlotType.RightHand, InventoryItemType.Weapon);
			// A ChanceCondition of 0 percent on the spare hand's object makes that slot refuse
			// every item.
			Scene.Child<ChanceCondition>(spare.gameObject, "Never").percent.value = 0f;
			swap = hero.MoveItem(hero.GetSlotByName("Bag1"), hero.GetSlotByName("Hand"));
			StandIn.RunFrames(5);
			Assert.Equal(false, swap.result);
			Assert.Equal("Sword", hero.GetSlotByName("Hand").Item.name);
			// a copy made for an item with no free slot, or for a slot that refuses it, is not left in the scene
			hero.AddItem(Item("Rock", InventoryItemType.Item), null, true);
			hero.AddItem(Item("Axe", InventoryItemType.Weapon), spare, true);
			StandIn.RunFrames(3);
			Assert.Null(GameObject.Find("Rock"));
			Assert.Null(GameObject.Find("Axe"));

			RemoveItemQuantityAction drink = new GameObject("Drink").AddComponent<RemoveItemQuantityAction>();
			drink.target = new CATarget(CATargetType.Owner);
			drink.itemName.value = "Potion";
			drink.count.value = 1;
			// Removing one from the stack of two leaves a count of 1, so the Equal-to-2 condition
			// turns false.
			Run(drink, hero.gameObject);
			Assert.False(Check(twoPotions, hero.gameObject));
			Assert.Equal(1, hero.GetItemCount("Potion"));
			// nor is one stacked onto the slot it is given
			hero.autoStackStackables = false;
			// The potion template is given straight to Bag1, which already holds one potion; the
			// count becomes 2 and only one Potion item exists in the scene.
			hero.AddItem(items[1], hero.GetSlotByName("Bag1"), true);
			StandIn.RunFrames(3);
			Assert.Equal(2, hero.GetItemCount("Potion"));
			Assert.Single(System.Array.FindAll(Object.FindObjectsOfType<InventoryItem>(), i => i.name == "Potion"));

			RemoveItemAction remove = new GameObject("Remove").AddComponent<RemoveItemAction>();
			remove.target = new CATarget(CATargetType.Owner);
			remove.itemName.value = "Potion";
			// RemoveItemAction takes the whole stack: both potions go, not just one, so HaveItem
			// turns false.
			Run(remove, hero.gameObject);
			HaveItemCondition hasPotion = new GameObject("Has potion").AddComponent<HaveItemCondition>();
			hasPotion.target = new CATarget(CATargetType.Owner);
			hasPotion.itemName.value = "Potion";
			Assert.False(Check(hasPotion, hero.gameObject));

			ClearInventoryAction clear = new GameObject("Clear").AddComponent<ClearInventoryAction>();
			clear.target = new CATarget(CATargetType.Owner);
			Run(clear, hero.gameObject);
			// Clearing also removes the equipped sword, and its model under the hero goes with it.
			Assert.Empty(hero.Items);
			Assert.Null(hero.transform.Find("SwordModel(Clone)"));
		}

		[Fact]
		public void EquipItemTakesOnlyAnAllowedSlotAndItsConditionsAnswer()
		{
			InventoryItem[] items = Start(SwordAndPotion);
			InventoryManager hero = Character("Hero");
			// A copy of the template left loose in the scene; renaming drops "(Clone)" so Named
			// targets "Sword" find it.
			InventoryItem sword = Object.Instantiate(items[0]);
			sword.name = "Sword";
			StandIn.Step();

			CanEquipItemCondition canEquip = new GameObject("Can equip").AddComponent<CanEquipItemCondition>();
			canEquip.target = new CATarget(CATargetType.Owner);
			canEquip.item = new CATarget(CATargetType.Named, "Sword");
			// The hand is still free, so the loose sword can be equipped.
			Assert.True(Check(canEquip, hero.gameObject));
			InventoryItemState onEquip = ItemState(sword, "OnEquip").GetComponent<InventoryItemState>();
			// IsAllowed runs the OnEquip state's SlotTypeCondition for a given slot: true for
			// Hand, false for Bag0.
			Assert.Equal(true, onEquip.IsAllowed(new CATContext(hero.gameObject), hero.GetSlotByName("Hand")).result);
			Assert.Equal(false, onEquip.IsAllowed(new CATContext(hero.gameObject), hero.GetSlotByName("Bag0")).result);

			EquipItemAction equip = new GameObject("Equip").AddComponent<EquipItemAction>();
			equip.target = new CATarget(CATargetType.Owner);
			equip.item = new CATarget(CATargetType.Named, "Sword");
			equip.slot.value = hero.GetSlotByName("Bag0");
			// Bag0 fails the sword's condition, so the equip does nothing and the sword stays
			// outside any slot.
			Run(equip, hero.gameObject);
			Assert.Null(sword.Slot);

			equip.slot.value = hero.GetSlotByName("Hand");
			Run(equip, hero.gameObject);
			// Equipping puts the sword in Hand, moves it to its OnEquip state and places its model
			// under the hero.
			Assert.Equal(hero.GetSlotByName("Hand"), sword.Slot);
			Assert.Equal("OnEquip", sword.CurrentState.name);
			Assert.NotNull(hero.transform.Find("SwordModel(Clone)"));
			Assert.False(Check(canEquip, hero.gameObject)); // the hand is taken: only a bag is left

			SlotTypeCondition isHand = new GameObject("Is a hand").AddComponent<SlotTypeCondition>();
			// A Named slot target finds the slot object by its name, "Hand".
			isHand.slot = new CATarget(CATargetType.Named, "Hand");
			isHand.type = EquipSlotType.RightHand;
			Assert.True(Check(isHand, hero.gameObject));
			isHand.type = EquipSlotType.Bag;
			Assert.False(Check(isHand, hero.gameObject));
		}

		[Fact]
		public void NothingCanBeEquippedWhenTheInventoryIsFull()
		{
			// A loose copy named "Loose stone" is kept out of the inventory so CanEquip has
			// something to check.
			InventoryItem[] items = Start(() => new[] { Item("Stone", InventoryItemType.Item) });
			InventoryManager hero = Character("Hero");
			Object.Instantiate(items[0]).name = "Loose stone";
			StandIn.Step();
			Run(Give("Stone"), hero.gameObject);
			// Two stones fill Bag0 and Bag1, and the hand takes weapons only, so a third stone has
			// no slot and CanEquip answers false.
			Run(Give("Stone"), hero.gameObject);

			CanEquipItemCondition canEquip = new GameObject("Can equip").AddComponent<CanEquipItemCondition>();
			canEquip.target = new CATarget(CATargetType.Owner);
			canEquip.item = new CATarget(CATargetType.Named, "Loose stone");
			Assert.False(Check(canEquip, hero.gameObject));
		}

		[Fact]
		public void TheInventoryComesBackAfterARestartAndItsCountIsShown()
		{
			Start(SwordAndPotion);
			InventoryManager hero = Character("Hero");
			StandIn.Step();
			Run(Give("Potion"), hero.gameObject);
			Run(Give("Potion"), hero.gameObject);
			Run(Give("Sword"), hero.gameObject);
			// Restart copies whatever is under the data path at this point, so the inventory must
			// be saved within this second.
			StandIn.RunSeconds(1f);

			Restart(() => Start(SwordAndPotion));
			// The rebuilt hero has the same name and so the same storage key, and loads the two
			// potions and the equipped sword.
			hero = Character("Hero");
			Text label = new GameObject("Potions").AddComponent<Text>();
			// The label shows the prefix followed by the Named character's count of the item and
			// updates when the inventory changes, from "Potions: 2" to "Potions: 3" after one more
			// give.
			UIItemCountDataBind count = label.gameObject.AddComponent<UIItemCountDataBind>();
			count.target = new CATarget(CATargetType.Named, "Hero");
			count.itemName.value = "Potion";
			count.prefix.value = "Potions: ";
			StandIn.RunFrames(3);

			Assert.Equal(2, hero.GetItemCount("Potion"));
			// The reloaded sword is back in Hand and in its OnEquip state, not only listed.
			Assert.Equal("OnEquip", hero.GetSlotByName("Hand").Item.CurrentState.name);
			Assert.Equal("Potions: 2", label.text);
			Run(Give("Potion"), hero.gameObject);
			Assert.Equal("Potions: 3", label.text);
		}

		[Fact]
		public void HaveItemTriggersFollowTheInventory()
		{
			Start(SwordAndPotion);
			InventoryManager hero = Character("Hero");
			StandIn.Step();
			List<bool> fired = new List<bool>();
			HaveItemTrigger has = new GameObject("Has potion").AddComponent<HaveItemTrigger>();
			has.target = new CATarget(CATargetType.Owner);
			has.itemName.value = "Potion";
			// Both triggers append their values to one list, so the list records the order in
			// which they fire.
			has.StartListening(new CATContext(hero.gameObject), (trigger, value, targets) => fired.Add(value));
			HaveItemQuantityTrigger two = new GameObject("Two potions").AddComponent<HaveItemQuantityTrigger>();
			two.target = new CATarget(CATargetType.Owner);
			two.itemName.value = "Potion";
			two.count.value = 2;
			// With GreaterThanOrEqualTo and a count of 2, this trigger fires true on the second
			// potion and false when the count drops below two.
			two.comparison = ComparisonType.GreaterThanOrEqualTo;
			two.StartListening(new CATContext(hero.gameObject), (trigger, value, targets) => fired.Add(value));

			Run(Give("Potion"), hero.gameObject);
			Run(Give("Potion"), hero.gameObject);
			List<GameObject> held = new List<GameObject>();
			// A fresh copy started while two potions are already held reports the potion object at
			// once, with no frame passing in between.
			Object.Instantiate(two).StartListening(new CATContext(hero.gameObject), (trigger, value, targets) => held.AddRange(targets));
			Assert.Equal(hero.GetItemByName("Potion").gameObject, Assert.Single(held));
			hero.RemoveAllItems();
			StandIn.RunFrames(3);
			// Trace: first potion fires has (true), second fires two (true), removing everything
			// fires both false, giving true, true, false, false.
			Assert.Equal(new[] { true, true, false, false }, fired);
		}

		/// <summary>Sets the held string value "status" of the named character.</summary>
		internal static SetStringValueAction SetStatus(GameObject parent, string character, string status)
		{
			SetStringValueAction set = Scene.Child<SetStringValueAction>(parent, "Status " + status);
			// The value is a Named reference to "status", pointed at the given character, so
			// running the action writes into that character's held values.
			set.value = ValueTests.Named<StringValue>(CATargetType.Named, "status");
			set.value.referenceTarget.named = character;
			set.newValue = new StringValue(status);
			return set;
		}

		/// <summary>A character with held values, starting with "status".</summary>
		internal static ValueHolder Holder(GameObject character)
		{
			// The held value starts as "idle", so any other reading proves an action wrote it.
			Scene.Child<StringValueComponent>(character, "status").value = "idle";
			return character.AddComponent<ValueHolder>();
		}

		[Fact]
		public void AnItemIsUsedWhenItCanBeAndItsTriggerFires()
		{
			Start(() =>
			{
				InventoryItem potion = Item("Potion", InventoryItemType.Item);
				SetStatus(ItemState(potion, "OnUse"), "Hero", "healed");
				HaveItemCondition needsCup = Scene.Child<HaveItemCondition>(ItemState(potion, "OnUse"), "Needs a cup");
				// The cup condition checks the Targeted object, which the use action fills from
				// its useTarget (the hero here), so the potion is usable only while the hero holds
				// a cup.
				needsCup.target = new CATarget(CATargetType.Targeted);
				needsCup.itemName.value = "Cup";
				return new[] { potion, Item("Cup", InventoryItemType.Item) };
			});
			InventoryManager hero = Character("Hero");
			ValueHolder values = Holder(hero.gameObject);
			StandIn.Step();
			Run(Give("Potion"), hero.gameObject);
			List<string> used = new List<string>();
			UseItemTrigger onUse = new GameObject("On use").AddComponent<UseItemTrigger>();
			onUse.target = new CATarget(CATargetType.Owner);
			onUse.StartListening(new CATContext(hero.gameObject), (trigger, value, targets) => used.Add(targets[0].name));

			CanUseItemCondition canUse = new GameObject("Can use").AddComponent<CanUseItemCondition>();
			canUse.target = new CATarget(CATargetType.Owner);
			canUse.item = new CATarget(CATargetType.Named, "Potion");
			// Without a cup the OnUse condition fails; after the cup is given it passes.
			Assert.False(Check(canUse, hero.gameObject));
			Run(Give("Cup"), hero.gameObject);
			Assert.True(Check(canUse, hero.gameObject));

			UseItemAction use = new GameObject("Use").AddComponent<UseItemAction>();
			use.target = new CATarget(CATargetType.Owner);
			use.item = new CATarget(CATargetType.Named, "Potion");
			use.useTarget = new CATarget(CATargetType.Owner);
			Run(use, hero.gameObject);
			// Using the potion ran its OnUse SetStatus action, turning the hero's status from
			// "idle" to "healed"; the UseItemTrigger reports the potion, and the potion is left in
			// its OnEquip state.
			Assert.Equal("healed", values["status"].GetGenericValue(new CATContext(hero.gameObject)));
			Assert.Equal(new[] { "Potion" }, used);
			Assert.Equal("OnEquip", hero.GetItemByName("Potion").CurrentState.name);
		}

		[Fact]
		public void AttachmentsChangeTheItemWhereASocketIsFreeAndComeOffAgain()
		{
			Start(() => new[] { Item("Sword", InventoryItemType.Weapon) });
			InventoryManager hero = Character("Hero");
			ValueHolder values = Holder(hero.gameObject);
			StandIn.Step();
			Run(Give("Sword"), hero.gameObject);
			InventoryItem sword = hero.GetItemByName("Sword");
			// One socket means a second socket attachment has no room, so adding the ruby twice
			// leaves one.
			sword.socketCount = 1;
			// itemName is a private field, so it is set by reflection to give ItemName a plain
			// "Sword" base for the prefix to build on.
			typeof(InventoryItem).GetField("itemName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sword, new LocalizedValue { value = "Sword" });

			Attachment flaming = StandIn.NewPrefab("Flaming").AddComponent<Attachment>();
			flaming.attachmentType = AttachmentType.Prefix;
			flaming.nameModifier.value = "Flaming ";
			flaming.descriptionModifier.value = "It burns.";
			SetStatus(flaming.gameObject, "Hero", "burning");
			Attachment ruby = StandIn.NewPrefab("Ruby").AddComponent<Attachment>();
			ruby.attachmentType = AttachmentType.Socket;
			ruby.descriptionModifier.value = " A ruby shines.";

			AddAttachmentAction add = new GameObject("Add").AddComponent<AddAttachmentAction>();
			add.item = new CATarget(CATargetType.Named, "Sword");
			add.attachment.value = flaming.gameObject;
			Run(add, hero.gameObject);
			add.attachment.value = ruby.gameObject;
			Run(add, hero.gameObject);
			Run(add, hero.gameObject);
			// Trace: the prefix "Flaming " goes before "Sword", and the descriptions join in
			// order, "It burns." then " A ruby shines.".
			Assert.Equal("Flaming Sword", sword.ItemName);
			Assert.Equal("It burns. A ruby shines.", sword.Description);
			Assert.Single(sword.Sockets);
			// The attachment carries a SetStatus action, which ran when it was added and set the
			// hero's status to "burning".
			Assert.Equal("burning", values["status"].GetGenericValue(new CATContext(hero.gameObject)));

			RemoveAttachmentAction remove = new GameObject("Remove").AddComponent<RemoveAttachmentAction>();
			remove.item = new CATarget(CATargetType.Named, "Sword");
			remove.attachmentName.value = "Flaming";
			// Removing by name "Flaming" restores the plain name and deletes the attachment's
			// child from the sword.
			Run(remove, hero.gameObject);
			Assert.Equal("Sword", sword.ItemName);
			Assert.Null(sword.transform.Find("Flaming"));
		}

		/// <summary>A sword with a socket, and a ruby that the inventory service lists.</summary>
		static InventoryItem[] SwordAndRuby()
		{
			Attachment ruby = StandIn.NewPrefab("Ruby").AddComponent<Attachment>();
			// The items callback runs after the services exist, so the InventoryService can be
			// found here and the ruby listed on it.
			Object.FindObjectsOfType<InventoryService>()[0].availableAttachments.Add(ruby);
			return new[] { Item("Sword", InventoryItemType.Weapon) };
		}

		[Fact]
		public void AnAttachmentAddedOrRemovedStaysSoAfterARestart()
		{
			Start(SwordAndRuby);
			InventoryManager hero = Character("Hero");
			StandIn.Step();
			Run(Give("Sword"), hero.gameObject);
			StandIn.RunSeconds(1f);
			AddAttachmentAction add = new GameObject("Add").AddComponent<AddAttachmentAction>();
			add.item = new CATarget(CATargetType.Named, "Sword");
			// The attachment added is a new object named Ruby, separate from the one SwordAndRuby
			// lists.
			add.attachment.value = StandIn.NewPrefab("Ruby").AddComponent<Attachment>().gameObject;
			Run(add, hero.gameObject);
			StandIn.RunSeconds(1f);

			// Two restarts check both directions: the first that the added ruby was saved, the
			// second that its removal was saved too.
			Restart(() => Start(SwordAndRuby));
			hero = Character("Hero");
			StandIn.RunFrames(3);
			Assert.Single(hero.GetItemByName("Sword").Attachments);
			RemoveAttachmentAction remove = new GameObject("Remove").AddComponent<RemoveAttachmentAction>();
			remove.item = new CATarget(CATargetType.Named, "Sword");
			remove.attachmentName.value = "Ruby";
			Run(remove, hero.gameObject);
			StandIn.RunSeconds(1f);

			Restart(() => Start(SwordAndRuby));
			hero = Character("Hero");
			StandIn.RunFrames(3);
			Assert.Empty(hero.GetItemByName("Sword").Attachments);
		}

		[Fact]
		public void ADroppedItemLiesOnTheGroundUntilSomeonePicksItUp()
		{
			InventoryItem[] items = Start(() => new[] { Item("Sword", InventoryItemType.Weapon) }, typeof(AudioService));
			InventoryService service = Conductor.GetConductor().GetComponentInChildren<InventoryService>();
			service.defaultPlacedItemPrefab = StandIn.NewPrefab("Pickup");
			// AudioClip.Create takes 44100 samples, one channel and 44100 Hz without streaming,
			// giving a one-second mono clip.
			AudioClip clink = AudioClip.Create("Clink", 44100, 1, 44100, false);
			service.defaultPlacedItemPrefab.AddComponent<PlacedItem>().pickupSound.value = clink;
			// Looking the sword up by asset name returns the same template object that was listed,
			// not a copy.
			Assert.Same(items[0], service.GetItem(new EldeVia.AssetBundles.BundledItemReference { assetName = "Sword" }).result);
			InventoryManager hero = Character("Hero");
			InventoryManager squire = Character("Squire");
			squire.transform.position = new Vector3(5f, 0f, 0f);
			StandIn.Step();
			Run(Give("Sword"), hero.gameObject);

			// dropped by both, the sword is dropped once, by the hero who has it
			hero.tag = squire.tag = "Party";
			// The drop is aimed at both tagged characters, but only the hero holds the sword, so
			// it is dropped once.
			DropItemAction drop = new GameObject("Drop").AddComponent<DropItemAction>();
			drop.target = new CATarget(CATargetType.Tagged, "Party");
			drop.item = new CATarget(CATargetType.Named, "Sword");
			drop.position = new CATargetPosition { type = CATargetType.Named, named = "Squire" };
			Run(drop, hero.gameObject);
			Assert.False(hero.HasItem("Sword"));
			PlacedItem placed = Assert.Single(Object.FindObjectsOfType<PlacedItem>());
			Assert.Equal("Sword", placed.name);
			Assert.Same(items[0], placed.item);
			// The dropped item is placed at the named Squire's position, (5, 0, 0), not at the
			// hero's.
			Assert.Equal(new Vector3(5f, 0f, 0f), placed.transform.position);

			List<string> pickedUpBy = new List<string>();
			PickedUpTrigger pickedUp = new GameObject("Picked up").AddComponent<PickedUpTrigger>();
			pickedUp.target = new CATarget(CATargetType.Named, "Sword");
			// The trigger watches the placed sword and reports whoever picks it up.
			pickedUp.StartListening(new CATContext(squire.gameObject), (trigger, value, targets) => pickedUpBy.Add(targets[0].name));
			PickUpItemAction pickUp = new GameObject("Pick up").AddComponent<PickUpItemAction>();
			pickUp.target = new CATarget(CATargetType.Owner);
			pickUp.item = new CATarget(CATargetType.Named, "Sword");
			Run(pickUp, squire.gameObject);
			Assert.Equal("Sword", squire.GetSlotByName("Hand").Item.name);
			Assert.Equal(new[] { "Squire" }, pickedUpBy);
			// The pickup sound comes from the placed item prefab's pickupSound, so picking up
			// plays the clink through the AudioService.
			Assert.True(Playing(clink));
		}

		static CATContext Click(Component clicked, Component player)
		{
			// The clicked object is the context owner and the player is the single targeted
			// object, which the pickup's Targeted interactor picks up.
			return new CATContext(clicked.gameObject, new List<GameObject> { player.gameObject });
		}

		[Fact]
		public void APickupInteractionMovesThePlacedItemIntoThePlayersInventory()
		{
			InventoryItem[] items = Start(() => new[] { Item("Sword", InventoryItemType.Weapon) });
			InventoryManager player = Character("Player");
			PlacedItem placed = new GameObject("Sword on the ground").AddComponent<PlacedItem>();
			placed.item = items[0];
			InteractionManager interactions = placed.gameObject.AddComponent<InteractionManager>();
			PickupItemInteraction pickup = Scene.Child<PickupItemInteraction>(placed.gameObject, "Pick up");
			pickup.target = new CATarget(CATargetType.Owner);
			pickup.interactor = new CATarget(CATargetType.Targeted);
			StandIn.Step();
			List<string> pickedUpBy = new List<string>();
			placed.Subscribe("OnPickedUp", evt => pickedUpBy.Add(((GameObject)evt.data).name));

			interactions.Interact(Click(placed, player), null);
			StandIn.RunFrames(3);
			Assert.Equal("Sword", player.GetSlotByName("Hand").Item.name);
			// Unity's == treats a destroyed object as null, so this shows the placed item was
			// destroyed after the pickup.
			Assert.True(placed == null);
			Assert.Equal(new[] { "Player" }, pickedUpBy);
		}

		/// <summary>A storage action on the owner, the chest and the sword, all three CATargets.</summary>
		static T SwordAndChest<T>(string name) where T : CATAction
		{
			T action = new GameObject(name).AddComponent<T>();
			// The fields are set by name through reflection, so T must declare public fields named
			// target, storage and item; GetField would otherwise return null and SetValue would
			// throw.
			typeof(T).GetField("target").SetValue(action, new CATarget(CATargetType.Owner));
			typeof(T).GetField("storage").SetValue(action, new CATarget(CATargetType.Named, "Chest"));
			typeof(T).GetField("item").SetValue(action, new CATarget(CATargetType.Named, "Sword"));
			return action;
		}

		[Fact]
		public void AStorageOpensItsWindowAndItemsMoveInAndOut()
		{
			Start(() => new[] { Item("Sword", InventoryItemType.Weapon) });
			InventoryManager player = Character("Player");
			InventoryManager chest = Character("Chest");
			InteractionManager interactions = chest.gameObject.AddComponent<InteractionManager>();
			StorageInteraction storage = Scene.Child<StorageInteraction>(chest.gameObject, "Storage");
			storage.target = new CATarget(CATargetType.Owner);
			storage.windowPrefab.value = StandIn.NewPrefab("Chest window");
			StandIn.Step();
			Run(Give("Sword"), player.gameObject);

			interactions.Interact(Click(chest, player), null);
			StandIn.Step();
			// Interacting with the chest opens a copy of its window prefab, named with "(Clone)".
			Assert.NotNull(GameObject.Find("Chest window(Clone)"));

			// Storing moves the sword from the player into the chest, and taking moves it back, so
			// each side holds it exactly once.
			Run(SwordAndChest<AddItemToStorageAction>("Store"), player.gameObject);
			Assert.False(player.HasItem("Sword"));
			Assert.True(chest.HasItem("Sword"));
			Run(SwordAndChest<RemoveItemFromStorageAction>("Take"), player.gameObject);
			Assert.True(player.HasItem("Sword"));
			Assert.False(chest.HasItem("Sword"));
		}

		[Fact]
		public void AStorageGivesAnItemOnlyToATakerWithRoom()
		{
			Start(() => new[] { Item("Spear", InventoryItemType.Weapon), Item("Gem", InventoryItemType.Item | InventoryItemType.Stackable), Item("Stone", InventoryItemType.Item) });
			InventoryManager player = Character("Player");
			InventoryManager porter = Character("Porter");
			InventoryManager chest = Character("Chest");
			chest.gameObject.AddComponent<InteractionManager>();
			Scene.Child<StorageInteraction>(chest.gameObject, "Storage").target = new CATarget(CATargetType.Owner);
			StandIn.Step();
			foreach (string item in new[] { "Spear", "Gem", "Gem", "Stone" })
				Run(Give(item), chest.gameObject);
			Run(Give("Stone"), porter.gameObject);
			// Two stones fill the porter's bags and his hand takes weapons only, so he has no room
			// for a gem.
			Run(Give("Stone"), porter.gameObject);

			RemoveItemFromStorageAction take = SwordAndChest<RemoveItemFromStorageAction>("Take");
			take.item = new CATarget(CATargetType.Named, "Gem");
			Run(take, porter.gameObject);
			// The porter has no room, so both gems stay in the chest.
			Assert.Equal(2, chest.GetItemCount("Gem"));
			take.item = new CATarget(CATargetType.Named, "Spear");
			// The player's hand is free, so the spear moves out of the chest to him.
			Run(take, player.gameObject);
			Assert.True(player.HasItem("Spear"));
			Assert.False(chest.HasItem("Spear"));
		}
	}
}
