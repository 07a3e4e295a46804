/*
 * Exercises the interactive objects (doors, chests, switches, traps, destructibles, spawners and
 * moving platforms) by building small scenes, driving them through actions, interactions, input
 * presses and stepped frames, and asserting on the state that results. Objects are found by name,
 * so each test relies on the names it creates being unique in its scene. The helpers share one
 * pattern: a behaviour is placed under the Idle state of a named state machine and pointed at that
 * machine by name. Conditions and triggers are then aimed at the same name to observe it. Each
 * test steps frames after setup so the state machines have started before anything is driven.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EldeVia.Areas;
using EldeVia.Realms;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.InteractiveObjects;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Loot;
using Xunit;

namespace EldeVia.Tests
{
	/// <summary>
	/// Most tests call a Start helper first, so each one begins from its own fresh Conductor and
	/// scene rather than from what an earlier test left behind.
	/// </summary>
	public class InteractiveObjectTests
	{
		/// <summary>The Conductor with names, storage, inventories, audio and interactions, and a hero
		/// (the player) at the origin whose inventory holds a brass key; before runs ahead of the start.</summary>
		static InventoryManager StartWithHero(System.Action before = null)
		{
			// Both Brass Key and Gold coin are registered as items here because the later chest
			// tests grant Gold coin through loot and check its count in the hero's inventory.
			InventoryTests.Start(() => { before?.Invoke(); return new[] { InventoryTests.Item("Brass Key", InventoryItemType.Item), InventoryTests.Item("Gold coin", InventoryItemType.Item) }; }, typeof(EldeVia.Audio.AudioService), typeof(InteractionService));
			InventoryManager hero = InventoryTests.Character("Hero");
			hero.tag = "Player";
			// The hero gets its own state machine before the key is given, and StandIn.Step runs
			// once between them so that machine exists when Give runs against the hero's object.
			hero.gameObject.AddComponent<StateMachine>();
			StandIn.Step();
			InventoryTests.Run(InventoryTests.Give("Brass Key"), hero.gameObject);
			return hero;
		}

		/// <summary>An object whose state machine runs the behaviour, on itself (by name), from its first frame.</summary>
		internal static T Behave<T>(string name, Vector3 at) where T : CATAction
		{
			// Position is set on the machine itself, so everything nested under it (the Idle state
			// and the behaviour) sits at that point too; Platform and the door tests read the
			// machine's transform for this reason.
			StateMachine machine = ValueTests.Machine(name, "Idle");
			machine.transform.position = at;
			T behaviour = Scene.Child<T>(Scene.Child<State>(machine.gameObject, "Idle").gameObject, typeof(T).Name);
			// The target is set by reflection because T is only known to be a CATAction; any T
			// passed here must declare a public field named target, or GetField returns null and
			// SetValue throws.
			typeof(T).GetField("target").SetValue(behaviour, new CATarget(CATargetType.Named, name));
			return behaviour;
		}

		/// <summary>
		/// Builds a condition of type T aimed at the named object, lets the caller adjust it, and
		/// returns whether QuestTests reports it passing; the check happens at call time, so a
		/// value read before and after an action shows the change.
		/// </summary>
		static bool Passes<T>(string on, System.Action<T> set = null) where T : CATCondition
		{
			return QuestTests.Passes<T>(c =>
			{
				c.GetType().GetField("target").SetValue(c, new CATarget(CATargetType.Named, on));
				set?.Invoke(c);
			});
		}

		/// <summary>
		/// Returns a state machine that watches for trigger T on the named object; the tests read
		/// its CurrentStateName and expect "Seen" once the trigger has fired.
		/// </summary>
		static StateMachine Watch<T>(string on, System.Action<T> set = null) where T : CATrigger
		{
			return QuestTests.Watcher<T>(t =>
			{
				t.GetType().GetField("target").SetValue(t, new CATarget(CATargetType.Named, on));
				set?.Invoke(t);
			});
		}

		/// <summary>Runs an action on the named target, as run by the given object, and steps two frames.</summary>
		internal static T Do<T>(string on, System.Action<T> set, GameObject by) where T : CATAction
		{
			// A fresh holder object is made on each call, so repeated Do calls never share an
			// action and earlier ones stay in the scene, where the tests can still Stop them
			// through the returned reference.
			T action = Scene.Child<T>(new GameObject(typeof(T).Name), "Do");
			typeof(T).GetField("target").SetValue(action, new CATarget(CATargetType.Named, on));
			set(action);
			// The runner is also the only targeted object in the context, so a door moves, or a
			// key is taken from, whichever object is passed as by.
			action.Run(new CATContext(by, new List<GameObject> { by }));
			// Two frames are stepped so effects that land on a later frame (dialogue, moves, loot)
			// are visible to the assertions that follow.
			StandIn.RunFrames(2);
			return action;
		}

		[Fact]
		public void ALockedDoorOpensWithTheKeyItTakesSpringsItsTrapAndMovesItsUserToTheOtherDoor()
		{
			InventoryManager hero = StartWithHero();
			DoorBehavior door = Behave<DoorBehavior>("Cellar door", Vector3.zero);
			// With destroyKeyOnUse and unlockWhenKeyIsUsed set, a successful open by the key
			// holder is expected both to consume the Brass Key and to leave the door unlocked
			// afterwards.
			door.isLocked.value = true;
			door.requiredKeyName.value = "Brass Key";
			door.destroyKeyOnUse.value = true;
			door.unlockWhenKeyIsUsed.value = true;
			door.destinationDoor = new CATarget(CATargetType.Named, "Cellar stairs");
			door.closedColliderTarget = new CATarget(CATargetType.Named, "Bars");
			// The trap is nested under the door's own behaviour object, which is how
			// IsDoorTrappedCondition finds it; with maxTriggerCount 1, a single firing drops the
			// count to 0, as asserted after the hero opens the door.
			TrapBehavior needle = Scene.Child<TrapBehavior>(door.gameObject, "Needle");
			needle.maxTriggerCount.value = 1;
			DialogueTests.Say(door.gameObject, "creak");
			// The second line is tied to the Stop action type, so it is spoken when the door
			// closes, while "creak" is spoken on opening.
			DialogueTests.Say(door.gameObject, "slam", CATActionType.Stop);
			new GameObject("Cellar stairs").transform.position = new Vector3(0, -5, 0);
			GameObject bars = new GameObject("Bars");
			InteractionManager handle = new GameObject("Handle", typeof(BoxCollider)).AddComponent<InteractionManager>();
			// The handle's interaction targets the door by name, so interacting with the handle
			// drives the door without being part of it.
			Scene.Child<DoorInteraction>(handle.gameObject, "Turn").target = new CATarget(CATargetType.Named, "Cellar door");
			GameObject stranger = new GameObject("Stranger");
			StandIn.RunFrames(2);
			// The watcher is created after the first two frames so it only records openings that
			// happen from here on.
			StateMachine opened = Watch<DoorTrigger>("Cellar door", t => t.isOpen.value = true);
			StandIn.RunFrames(2);

			Assert.True(Passes<IsDoorLockedCondition>("Cellar door"));
			Assert.True(Passes<IsDoorTrappedCondition>("Cellar door"));
			// The stranger holds no key while the door is locked, so the condition fails; the
			// Player target resolves to the hero, who carries the Brass Key.
			Assert.False(Passes<CanOpenDoorCondition>("Cellar door", c => c.opener = new CATarget(CATargetType.Named, "Stranger")));
			Assert.True(Passes<CanOpenDoorCondition>("Cellar door", c => c.opener = new CATarget(CATargetType.Player)));
			// A failed open by the stranger must leave the door closed and the key untouched,
			// which the later asserts on the hero's inventory depend on.
			Do<OpenDoorAction>("Cellar door", a => a.doorAction = DoorActionType.Open, stranger);
			Assert.False(Passes<IsDoorOpenCondition>("Cellar door"));

			// One successful open does all of this at once: the key is consumed, the lock is
			// cleared, the hero is moved to Cellar stairs at (0, -5, 0), Bars is deactivated,
			// "creak" is spoken, the needle fires, and the watcher reaches Seen.
			Do<OpenDoorAction>("Cellar door", a => a.doorAction = DoorActionType.Open, hero.gameObject);
			Assert.True(Passes<IsDoorOpenCondition>("Cellar door"));
			Assert.False(Passes<IsDoorLockedCondition>("Cellar door"));
			Assert.False(hero.HasItem("Brass Key"));
			Assert.Equal(new Vector3(0, -5, 0), hero.transform.position);
			Assert.False(bars.activeSelf);
			Assert.Equal("creak", DialogueTests.Said());
			Assert.Equal(0, needle.maxTriggerCount.value);
			Assert.Equal("Seen", opened.CurrentStateName);

			// Interacting with the handle while the door is open closes it, and "slam" is spoken,
			// so the door interaction acts as a toggle here.
			handle.Interact(new CATContext(handle.gameObject, new List<GameObject> { hero.gameObject }), null);
			StandIn.RunFrames(2);
			Assert.False(Passes<IsDoorOpenCondition>("Cellar door"));
			Assert.Equal("slam", DialogueTests.Said());
			Do<OpenDoorAction>("Cellar door", a => a.doorAction = DoorActionType.Toggle, hero.gameObject);
			Assert.True(Passes<IsDoorOpenCondition>("Cellar door"));
			Do<OpenDoorAction>("Cellar door", a => a.doorAction = DoorActionType.Close, hero.gameObject);
			Assert.False(Passes<IsDoorOpenCondition>("Cellar door"));

			// Once relocked, a Toggle does not open the door, because the hero's Brass Key was
			// consumed by the first opening.
			Do<LockDoorAction>("Cellar door", a => a.locked.value = true, hero.gameObject);
			Assert.True(Passes<IsDoorLockedCondition>("Cellar door"));
			Do<OpenDoorAction>("Cellar door", a => a.doorAction = DoorActionType.Toggle, hero.gameObject);
			Assert.False(Passes<IsDoorOpenCondition>("Cellar door"));
			// Disarming the only trap under the door is enough to make IsDoorTrappedCondition
			// fail.
			needle.armed.value = false;
			Assert.False(Passes<IsDoorTrappedCondition>("Cellar door"));
		}

		[Fact]
		public void TheUseButtonAtALockedDoorsHandleOpensItWithThePlayersKeyAndMovesHimThrough()
		{
			InteractionType use = null;
			// The Use interaction type has to be created inside the before callback, because it
			// must exist on the InteractionService before the hero is set up and the handle is
			// offered.
			InventoryManager hero = StartWithHero(() => use = InteractionTests.Use(Conductor.GetConductor().GetComponentInChildren<InteractionService>()));
			DoorBehavior door = Behave<DoorBehavior>("Cellar door", Vector3.zero);
			door.isLocked.value = true;
			door.requiredKeyName.value = "Brass Key";
			door.destinationDoor = new CATarget(CATargetType.Named, "Cellar stairs");
			new GameObject("Cellar stairs").transform.position = new Vector3(0, -5, 0);
			InteractionManager handle = new GameObject("Handle", typeof(BoxCollider)).AddComponent<InteractionManager>();
			// The handle sits one unit from the hero at the origin, which is the hero's reach when
			// the Interact button is pressed.
			handle.transform.position = new Vector3(1, 0, 0);
			InteractionTests.Offer<DoorInteraction>(handle, use, "turn").target = new CATarget(CATargetType.Named, "Cellar door");
			StandIn.RunFrames(2);

			// One press runs the whole chain: the offered interaction, the door, and the key check
			// against the Player, ending with the hero at Cellar stairs.
			InteractionTests.Press("Interact");
			Assert.True(Passes<IsDoorOpenCondition>("Cellar door"));
			Assert.Equal(new Vector3(0, -5, 0), hero.transform.position);
		}

		[Fact]
		public void ADoorOpenedFromElsewhereFiresItsOwnEventsKeepsItsDefaultsAndRunsItsTrapsInItsOwnContext()
		{
			Scene.Start(typeof(EldeVia.Name.NameService));
			DoorBehavior gate = Behave<DoorBehavior>("Garden gate", Vector3.zero);
			// With the target set to Owner, actions and conditions aimed at "Garden gate" from
			// another object still act on this gate, and its traps run in the gate's own context
			// rather than the caller's.
			gate.target = new CATarget(CATargetType.Owner);
			GameObject gateObject = GameObject.Find("Garden gate");
			TrapBehavior spikes = Scene.Child<TrapBehavior>(gate.gameObject, "Spikes");
			spikes.disarmAnimationTrigger.value = "Lower";
			// The animator declares a Lower trigger parameter so the disarm animation trigger set
			// on the spikes can be observed with GetBool.
			Animator animator = AnimationTests.Animated(gateObject, new string[0], ("Lower", AnimatorControllerParameterType.Trigger));
			DialogueTests.Say(spikes.gameObject, "ouch");
			// The proximity trigger under the spikes fires only for Walker within one unit of the
			// gate at the origin; Walker starts five units away at the lever.
			ProximityTrigger edge = Scene.Child<ProximityTrigger>(spikes.gameObject, "Edge");
			edge.radius.value = 1f;
			edge.collideTarget = new CATarget(CATargetType.Named, "Walker");
			GameObject lever = new GameObject("Lever");
			lever.transform.position = new Vector3(5, 0, 0);
			GameObject walker = new GameObject("Walker", typeof(BoxCollider));
			walker.transform.position = lever.transform.position;
			StandIn.RunFrames(2);
			StateMachine opened = Watch<DoorTrigger>("Garden gate", t => t.isOpen.value = true);
			StandIn.RunFrames(2);

			// revertOnStop makes the disarm last only until Stop is called on this action, which
			// is why the reference is kept.
			SetTrapArmedAction disarm = Do<SetTrapArmedAction>("Garden gate", a => { a.arm.value = false; a.revertOnStop = true; }, lever);
			Assert.True(animator.GetBool("Lower"));
			// The lever opens the gate but is not moved: no destination door is set, so the lever
			// stays at (5, 0, 0), and since the spikes are disarmed nothing is said.
			Do<OpenDoorAction>("Garden gate", a => a.doorAction = DoorActionType.Open, lever);
			Assert.Equal("Seen", opened.CurrentStateName);
			Assert.True(gateObject.activeSelf);
			Assert.Equal(new Vector3(5, 0, 0), lever.transform.position);
			Assert.Null(DialogueTests.Said());

			// Rearming alone says nothing; the trap speaks "ouch" only once Walker is moved to the
			// origin and the proximity trigger fires.
			disarm.Stop();
			StandIn.RunFrames(2);
			Assert.Null(DialogueTests.Said());
			walker.transform.position = Vector3.zero;
			StandIn.RunFrames(2);
			Assert.Equal("ouch", DialogueTests.Said());

			// The gate's lock is a value held on the gate, and the lever is asked without a key.
			Scene.Child<BoolValueComponent>(gateObject, "barred").value = true;
			gateObject.AddComponent<ValueHolder>();
			// isLocked is replaced by a named reference read through Owner, so it resolves against
			// the gate's own value holder even when asked on behalf of the lever.
			gate.isLocked = ValueTests.Named<BoolValue>(CATargetType.Owner, "barred");
			Assert.False(Passes<CanOpenDoorCondition>("Garden gate", c => c.opener = new CATarget(CATargetType.Named, "Lever")));
		}

		[Fact]
		public void ADoorLeadsItsUserToTheDoorOfAnotherSceneOrArea()
		{
			Conductor conductor = Scene.Start(typeof(EldeVia.Name.NameService), typeof(EldeVia.Storage.LocalStorageService), typeof(EldeVia.Realms.RealmService), typeof(AreaService));
			// Build indices follow this order: Town 0, Cellar 1, Forest 2, Undercurrent 3.
			StandIn.SetBuildScenes("Town", "Cellar", "Forest", "Undercurrent");
			// Each loaded scene gets a "<scene> gate" at x equal to its build index, so Cellar
			// gate lands at (1, 0, 0), Forest gate at (2, 0, 0) and Undercurrent gate at (3, 0,
			// 0); these are the door targets and the expected hero positions.
			SceneManager.sceneLoaded += (scene, mode) => new GameObject(scene.name + " gate").transform.position = new Vector3(scene.buildIndex, 0, 0);
			Realm overworld = ScriptableObject.CreateInstance<Realm>();
			overworld.name = "Overworld";
			conductor.GetComponentInChildren<EldeVia.Realms.RealmService>().realm = overworld;
			Area forest = ScriptableObject.CreateInstance<Area>();
			forest.realmID = "Overworld";
			forest.areaID = "forest";
			forest.sceneName = "Forest";
			// The Forest area belongs to the realm named Overworld, which the RealmService is set
			// to, so the area ID "forest" can resolve to the Forest scene.
			conductor.GetComponentInChildren<AreaService>().localAreas.Add(forest);
			GameObject hero = new GameObject("Hero");
			hero.tag = "Player";
			// The hero is kept across scene loads; without this a single-mode load would destroy
			// him before he could be moved to the destination gate.
			Object.DontDestroyOnLoad(hero);
			DoorBehavior trapdoor = Behave<DoorBehavior>("Trapdoor", Vector3.zero);
			trapdoor.destinationScene.value = "Cellar";
			// The additive load adds Cellar without replacing the active scene; the test checks
			// only that Cellar is valid and that the hero stands at Cellar gate.
			trapdoor.mode = LoadSceneMode.Additive;
			trapdoor.destinationDoor = new CATarget(CATargetType.Named, "Cellar gate");
			StandIn.RunFrames(2);

			Do<OpenDoorAction>("Trapdoor", a => a.doorAction = DoorActionType.Open, hero);
			// Ten frames are stepped rather than two because the scene load and the move to the
			// destination door happen over several frames.
			StandIn.RunFrames(10);
			Assert.True(SceneManager.GetSceneByName("Cellar").IsValid());
			Assert.Equal(new Vector3(1, 0, 0), hero.transform.position);

			DoorBehavior hatch = Behave<DoorBehavior>("Hatch", Vector3.zero);
			// Here the destination is an area ID rather than a scene name, and the test expects
			// Forest to end up as the active scene.
			hatch.destinationAreaID.value = "forest";
			hatch.destinationDoor = new CATarget(CATargetType.Named, "Forest gate");
			StandIn.RunFrames(2);
			Do<OpenDoorAction>("Hatch", a => a.doorAction = DoorActionType.Open, hero);
			StandIn.RunFrames(10);
			Assert.Equal("Forest", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(2, 0, 0), hero.transform.position);

			DoorBehavior stairs = Behave<DoorBehavior>("Stairs", Vector3.zero);
			// No mode is set for Stairs, and the test expects Undercurrent to become the active
			// scene with the hero at x = 3.
			stairs.destinationScene.value = "Undercurrent";
			stairs.destinationDoor = new CATarget(CATargetType.Named, "Undercurrent gate");
			StandIn.RunFrames(2);
			Do<OpenDoorAction>("Stairs", a => a.doorAction = DoorActionType.Open, hero);
			StandIn.RunFrames(10);
			Assert.Equal("Undercurrent", SceneManager.GetActiveScene().name);
			Assert.Equal(new Vector3(3, 0, 0), hero.transform.position);
		}

		/// <summary>A loot interaction on the chest's object that gives whoever opens it one gold coin.</summary>
		static void Coins(GameObject box)
		{
			LootInteraction loot = Scene.Child<LootInteraction>(box, "Loot");
			WeightedLootTable table = Scene.Child<WeightedLootTable>(loot.gameObject, "Table");
			InventoryItemLootItem coin = Scene.Child<InventoryItemLootItem>(table.gameObject, "Coin");
			// With a single entry of weight 1 and exactly one roll, the table always picks the
			// coin.
			coin.weight.value = 1f;
			// Targeted sends the coin to the targeted objects of the loot context, so only an
			// interaction whose context lists the hero pays him.
			coin.target = new CATarget(CATargetType.Targeted);
			coin.itemName.value = "Gold coin";
			loot.lootTable.value = table;
			loot.minimumRollCount.value = 1;
			loot.maximumRollCount.value = 1;
			// waitForOpen holds the loot until the chest is open, which is why opening by action
			// alone pays nothing in the test that follows.
			loot.waitForOpen.value = true;
			loot.target = new CATarget(CATargetType.Owner);
		}

		[Fact]
		public void ALockedChestOpensWithTheKeyAndGrantsItsLootOnce()
		{
			InventoryManager hero = StartWithHero();
			ChestBehavior chest = Behave<ChestBehavior>("Strongbox", Vector3.zero);
			chest.isLocked.value = true;
			chest.requiredKeyName.value = "Brass Key";
			// autoLootOnOpen lets a single interaction both open the chest and hand out its loot.
			chest.autoLootOnOpen.value = true;
			TrapBehavior dart = Scene.Child<TrapBehavior>(chest.gameObject, "Dart");
			dart.maxTriggerCount.value = 1;
			GameObject box = GameObject.Find("Strongbox");
			InteractionManager lid = box.AddComponent<InteractionManager>();
			ChestInteraction lift = Scene.Child<ChestInteraction>(box, "Lift");
			lift.target = new CATarget(CATargetType.Owner);
			// The opener is the Player, so the lid's context needs no targets for the hero's key
			// to be checked.
			lift.opener = new CATarget(CATargetType.Player);
			Coins(box);
			GameObject stranger = new GameObject("Stranger");
			StandIn.RunFrames(2);
			StateMachine opened = Watch<ChestTrigger>("Strongbox", t => t.isOpen.value = true);
			StandIn.RunFrames(2);

			Assert.True(Passes<IsChestLockedCondition>("Strongbox"));
			Assert.True(Passes<IsChestTrappedCondition>("Strongbox"));
			Assert.False(Passes<CanOpenChestCondition>("Strongbox", c => c.opener = new CATarget(CATargetType.Named, "Stranger")));
			Do<OpenChestAction>("Strongbox", a => a.chestAction = ChestActionType.Open, stranger);
			Assert.False(Passes<IsChestOpenCondition>("Strongbox"));

			// The context names only the chest, yet the hero gets the coin and keeps his Brass
			// Key, since destroyKeyOnUse is not set on this chest.
			lid.Interact(new CATContext(box), null);
			StandIn.RunFrames(2);
			Assert.True(Passes<IsChestOpenCondition>("Strongbox"));
			Assert.True(hero.HasItem("Brass Key"));
			Assert.Equal(1, hero.GetItemCount("Gold coin"));
			Assert.Equal(0, dart.maxTriggerCount.value);
			Assert.Equal("Seen", opened.CurrentStateName);

			Do<OpenChestAction>("Strongbox", a => a.chestAction = ChestActionType.Toggle, hero.gameObject);
			Assert.False(Passes<IsChestOpenCondition>("Strongbox"));
			// Reopening after a Toggle leaves the coin count at 1, so the loot is granted once and
			// not again on later openings.
			Do<OpenChestAction>("Strongbox", a => a.chestAction = ChestActionType.Open, hero.gameObject);
			Assert.Equal(1, hero.GetItemCount("Gold coin"));
			Do<OpenChestAction>("Strongbox", a => a.chestAction = ChestActionType.Close, hero.gameObject);
			Assert.False(Passes<IsChestOpenCondition>("Strongbox"));

			dart.armed.value = false;
			Assert.False(Passes<IsChestTrappedCondition>("Strongbox"));
			// locked is set false here, the reverse of the door test, and the lock clears without
			// any key.
			Do<LockChestAction>("Strongbox", a => a.locked.value = false, hero.gameObject);
			Assert.False(Passes<IsChestLockedCondition>("Strongbox"));
		}

		[Fact]
		public void AChestOpenedByTheHerosActionFiresItsOwnEventsAndGivesHimItsLoot()
		{
			InventoryManager hero = StartWithHero();
			// The chest has no lock, so opening it by action succeeds at once and fires the
			// watcher; the coin waits for an interaction on the open chest.
			Behave<ChestBehavior>("Coin chest", Vector3.zero).target = new CATarget(CATargetType.Owner);
			GameObject box = GameObject.Find("Coin chest");
			InteractionManager lid = box.AddComponent<InteractionManager>();
			Coins(box);
			StandIn.RunFrames(2);
			StateMachine opened = Watch<ChestTrigger>("Coin chest", t => t.isOpen.value = true);
			StandIn.RunFrames(2);

			Do<OpenChestAction>("Coin chest", a => a.chestAction = ChestActionType.Open, hero.gameObject);
			Assert.Equal("Seen", opened.CurrentStateName);
			Assert.Equal(0, hero.GetItemCount("Gold coin"));
			// The hero is listed as targeted here, which is where the Targeted coin is sent.
			lid.Interact(new CATContext(box, new List<GameObject> { hero.gameObject }), null);
			StandIn.RunFrames(2);
			Assert.Equal(1, hero.GetItemCount("Gold coin"));
		}

		[Fact]
		public void AChestAskedFromElsewhereReadsItsKeyNameOnItself()
		{
			StartWithHero();
			ChestBehavior reliquary = Behave<ChestBehavior>("Reliquary", Vector3.zero);
			reliquary.target = new CATarget(CATargetType.Owner);
			reliquary.isLocked.value = true;
			GameObject box = GameObject.Find("Reliquary");
			// The key name lives in a string value on the chest itself; reading it through Owner
			// makes it resolve on the chest even though the condition is run from elsewhere.
			Scene.Child<StringValueComponent>(box, "reliquaryKey").value = "Brass Key";
			box.AddComponent<ValueHolder>();
			reliquary.requiredKeyName = ValueTests.Named<StringValue>(CATargetType.Owner, "reliquaryKey");
			StandIn.RunFrames(2);

			Assert.True(Passes<CanOpenChestCondition>("Reliquary", c => c.opener = new CATarget(CATargetType.Player)));
		}

		[Fact]
		public void ASwitchTurnsOnAndOffNotifiesItsDoorAndAMomentaryOneSpringsBack()
		{
			Scene.Start(typeof(EldeVia.Name.NameService), typeof(InteractionService));
			// Clearing closedColliderTarget keeps the gate from toggling any collider object, so
			// only its open state changes when the lever notifies it.
			Behave<DoorBehavior>("Gate", Vector3.zero).closedColliderTarget = new CATarget(CATargetType.None);
			Behave<ChestBehavior>("Coffer", Vector3.zero);
			SwitchBehavior lever = Behave<SwitchBehavior>("Lever", Vector3.zero);
			// The switch notifies the named Gate, which opens as the switch turns on and closes as
			// it turns off.
			lever.notificationTarget = new CATarget(CATargetType.Named, "Gate");
			DialogueTests.Say(lever.gameObject, "clunk");
			DialogueTests.Say(lever.gameObject, "clink", CATActionType.Stop);
			GameObject handle = GameObject.Find("Lever");
			InteractionManager pull = handle.AddComponent<InteractionManager>();
			Scene.Child<SwitchInteraction>(handle, "Pull").target = new CATarget(CATargetType.Owner);
			GameObject hand = new GameObject("Hand");
			StandIn.RunFrames(2);
			StateMachine on = Watch<SwitchTrigger>("Lever", t => t.state.value = true);
			int gateOpenings = 0;
			// Counts every OnSwitchOn the gate receives; the total of 2 at the end comes from the
			// first On and the momentary press.
			GameObject.Find("Gate").GetComponent<StateMachine>().Subscribe("OnSwitchOn", e => gateOpenings++);
			StandIn.RunFrames(2);

			Do<FlipSwitchAction>("Lever", a => a.switchAction = SwitchActionType.On, hand);
			Assert.True(Passes<SwitchCondition>("Lever"));
			Assert.True(Passes<IsDoorOpenCondition>("Gate"));
			Assert.Equal("clunk", DialogueTests.Said());
			Assert.Equal("Seen", on.CurrentStateName);

			// The Pull interaction flips the lever back off, and the gate closes with it.
			pull.Interact(new CATContext(handle), null);
			StandIn.RunFrames(2);
			Assert.False(Passes<SwitchCondition>("Lever"));
			Assert.False(Passes<IsDoorOpenCondition>("Gate"));
			Assert.Equal("clink", DialogueTests.Said());

			lever.isMomentary.value = true;
			// A momentary switch springs back at once: after the Toggle it reads off, the gate is
			// closed and "clink" was spoken last, yet it still sent one more OnSwitchOn.
			Do<FlipSwitchAction>("Lever", a => a.switchAction = SwitchActionType.Toggle, hand);
			Assert.False(Passes<SwitchCondition>("Lever"));
			Assert.False(Passes<IsDoorOpenCondition>("Gate"));
			Assert.Equal("clink", DialogueTests.Said());
			Assert.Equal(2, gateOpenings);

			lever.isMomentary.value = false;
			// Pointing the notification at a chest opens the chest instead, so the same lever
			// drives both kinds of object.
			lever.notificationTarget = new CATarget(CATargetType.Named, "Coffer");
			Do<FlipSwitchAction>("Lever", a => a.switchAction = SwitchActionType.On, hand);
			Assert.True(Passes<IsChestOpenCondition>("Coffer"));
		}

		[Fact]
		public void ATrapFiresWithinItsCountAndChanceWhileArmedAndIsDetectedOrDisarmedAgainstTheActorsStat()
		{
			Scene.Start(typeof(EldeVia.Name.NameService));
			TrapBehavior pit = Behave<TrapBehavior>("Pit", Vector3.zero);
			pit.maxTriggerCount.value = 2;
			Scene.Child<InputButtonTrigger>(pit.gameObject, "Step").buttonName.value = "Step";
			DialogueTests.Say(pit.gameObject, "fell");
			// "missed" is tied to the Else branch, which runs when the chance roll fails.
			DialogueTests.Say(pit.gameObject, "missed", CATActionType.Else);
			GameObject thief = new GameObject("Thief");
			Scene.Child<FloatValueComponent>(thief, "nimbleness").value = 0.6f;
			thief.AddComponent<ValueHolder>();
			StandIn.RunFrames(2);
			// Each step clears the global "said" before pressing Step, so null means the trap
			// neither fired nor missed on that press.
			System.Func<string> step = () => { ValueHolder.Globals["said"] = new StringValue((string)null); InteractionTests.Press("Step"); return DialogueTests.Said(); };

			// With maxTriggerCount 2: the first press fires (count 1), chance 0 gives "missed"
			// without using a count, chance 1 fires again (count 0), and the next press does
			// nothing.
			Assert.Equal("fell", step());
			pit.triggerChance.value = 0f;
			Assert.Equal("missed", step());
			pit.triggerChance.value = 1f;
			Assert.Equal("fell", step());
			Assert.Null(step());

			// With the count at -1 the trap fires again below after its two uses, so the test
			// treats -1 as lifting the cap.
			pit.maxTriggerCount.value = -1;
			SetTrapArmedAction disarm = Do<SetTrapArmedAction>("Pit", a => { a.arm.value = false; a.revertOnStop = true; }, thief);
			Assert.Null(step());
			disarm.Stop();
			Assert.Equal("fell", step());

			// The roll must exceed the difficulty less the actor's stat.
			pit.detectionDifficulty.value = 1.6f;
			pit.detectionStatName.value = "nimbleness";
			System.Func<bool> spots = () => Passes<DetectTrapCondition>("Pit", c => c.detector = new CATarget(CATargetType.Named, "Thief"));
			Assert.False(spots());
			pit.detectionDifficulty.value = 0.5f;
			Assert.True(spots());
			pit.disarmDifficulty.value = 0.5f;
			pit.disarmStatName.value = "nimbleness";
			// With disarm difficulty 0.5 and nimbleness 0.6, the thief succeeds, and the trap then
			// stays silent on Step.
			Do<DisarmTrapAction>("Pit", a => a.disarmer = new CATarget(CATargetType.Named, "Thief"), thief);
			Assert.False(pit.armed.value);
			Assert.Null(step());
		}

		/// <summary>A destructible on the object's own state machine that breaks into two planks and grants a loot roll that says "loot".</summary>
		static DestructibleBehavior Breakable(GameObject go)
		{
			StateMachine machine = go.AddComponent<StateMachine>();
			machine.InitialState.value = "Idle";
			// The behaviour sits under the Idle state of the object's own machine, and its Owner
			// target makes it break that object rather than a named one.
			DestructibleBehavior breaks = Scene.Child<DestructibleBehavior>(Scene.Child<State>(go, "Idle").gameObject, "Breaks");
			breaks.target = new CATarget(CATargetType.Owner);
			GameObject plank = StandIn.NewPrefab("Plank");
			plank.AddComponent<Rigidbody>().useGravity = false;
			// The same prefab is listed twice, so AllPieces spawns two planks for each object
			// broken; gravity is off so the outward force alone moves them.
			breaks.destroyedPieces.value = new List<GameObject> { plank, plank };
			breaks.spawnType = DestructionSpawnType.AllPieces;
			breaks.outwardForce.value = 100f;
			WeightedLootTable table = Scene.Child<WeightedLootTable>(breaks.gameObject, "Loot");
			LootTableItem loot = Scene.Child<LootTableItem>(table.gameObject, "Shiny");
			loot.weight.value = 1f;
			DialogueTests.Say(loot.gameObject, "loot");
			breaks.lootTable.value = table;
			breaks.minimumRollCount.value = 1;
			SetStringValueAction crash = Scene.Child<SetStringValueAction>(breaks.gameObject, "Crash");
			// Crash records the broken object's name in the global "broken", which is how the
			// tests tell which destructible broke last.
			crash.value = ValueTests.Named<StringValue>(CATargetType.Global, "broken");
			crash.newValue = new StringValue(go.name);
			return breaks;
		}

		[Fact]
		public void ADestructibleBreaksIntoItsPiecesGrantsItsLootAndGoesAwayOnDeathTriggerOrAction()
		{
			CombatTests.Start();
			CombatManager hero = CombatTests.Fighter("Hero", 50);
			CombatManager crate = CombatTests.Fighter("Crate", 5);
			crate.transform.position = new Vector3(3, 0, 0);
			// Only the crate breaks on death; the barrel and the vase need an action or a trigger.
			Breakable(crate.gameObject).destructOnDeath.value = true;
			GameObject barrel = new GameObject("Barrel");
			Breakable(barrel);
			GameObject vase = new GameObject("Vase");
			DestructibleBehavior shatters = Breakable(vase);
			Scene.Child<InputButtonTrigger>(shatters.gameObject, "Kick").buttonName.value = "Kick";
			StandIn.RunFrames(2);

			// A 10-point attack on a 5-point crate kills it, and destructOnDeath then destroys the
			// crate and spawns its pieces.
			CombatTests.Run(CombatTests.Attack(hero, "Crate", 10), hero);
			StandIn.RunFrames(3);
			Assert.True(crate == null);
			Rigidbody[] planks = Object.FindObjectsOfType<Rigidbody>();
			Assert.Equal(2, planks.Length);
			// Each plank must be moving and lie within one unit of the crate's position (3, 0, 0).
			Assert.All(planks, p => Assert.True(p.velocity.magnitude > 0f && (p.transform.position - new Vector3(3, 0, 0)).magnitude < 1f));
			Assert.Equal("loot", DialogueTests.Said());
			Assert.Equal("Crate", ValueHolder.Globals["broken"].GetGenericValue(null));

			// said is cleared so the "loot" read next can only come from the barrel.
			ValueHolder.Globals["said"] = new StringValue((string)null);
			Do<DestroyDestructibleAction>("Barrel", a => { }, hero.gameObject);
			StandIn.RunFrames(3);
			Assert.True(barrel == null);
			Assert.Equal("loot", DialogueTests.Said());
			Assert.Equal("Barrel", ValueHolder.Globals["broken"].GetGenericValue(null));

			// While the behaviour is stopped, its Kick trigger does nothing, so the vase survives
			// the first press; after Run it breaks.
			shatters.Stop();
			InteractionTests.Press("Kick");
			StandIn.RunFrames(3);
			Assert.False(vase == null);
			shatters.Run(new CATContext(vase));
			InteractionTests.Press("Kick");
			StandIn.RunFrames(3);
			Assert.True(vase == null);
			// Six bodies are counted: two planks each from the crate, the barrel and the vase.
			Assert.Equal(6, Object.FindObjectsOfType<Rigidbody>().Length);

			// A 2D shard flies away from the centre of the blast, the hero below the jar.
			GameObject jar = new GameObject("Jar");
			jar.transform.position = new Vector3(0, 2, 0);
			DestructibleBehavior bursts = Breakable(jar);
			GameObject shard = StandIn.NewPrefab("Shard");
			shard.AddComponent<Rigidbody2D>().gravityScale = 0f;
			bursts.destroyedPieces.value = new List<GameObject> { shard };
			bursts.explosionRadius.value = 5f;
			// The blast centre is the hero's position rather than the jar's own, so the direction
			// of the push is set by where the hero stands.
			bursts.explosionPosition = new CATargetPosition { type = CATargetType.Named, named = "Hero" };
			StandIn.RunFrames(2);
			Do<DestroyDestructibleAction>("Jar", a => { }, hero.gameObject);
			StandIn.RunFrames(3);
			// The only 2D body is the shard, and its upward velocity shows it was pushed away from
			// a centre below the jar.
			Assert.True(Object.FindObjectsOfType<Rigidbody2D>()[0].velocity.y > 0f);
		}

		/// <summary>
		/// Counts active combatants whose names begin with "Goblin", which takes in the spawned
		/// copies named Goblin-0, Goblin-1 and so on.
		/// </summary>
		static int Goblins() { return System.Array.FindAll(Object.FindObjectsOfType<CombatManager>(), c => c.name.StartsWith("Goblin")).Length; }

		[Fact]
		public void ASpawnerSpawnsWithinItsIntervalAliveLimitAndCountAndFreesTheSlotOfWhatDies()
		{
			CombatTests.Start();
			CombatManager hero = CombatTests.Fighter("Hero", 50);
			GameObject goblin = CombatTests.Fighter("Goblin", 5).gameObject;
			StandIn.MakePrefab(goblin);
			SpawnCampBehavior camp = Behave<SpawnCampBehavior>("Camp", new Vector3(5, 0, 0));
			SpawnerBehavior spawner = Scene.Child<SpawnerBehavior>(camp.gameObject, "Goblins");
			SpawnEntry entry = new SpawnEntry { weight = new FloatValue(1f), items = new GameObjectListValue(new List<GameObject> { goblin }), position = new CATargetPosition() };
			spawner.entries.Add(entry);
			// Setting min and max interval equal gives a fixed one-second wait between spawns.
			spawner.minInterval.value = spawner.maxInterval.value = 1f;
			// At most 2 spawned goblins alive at once and 4 spawned in all; spawnImmediately
			// places the first one at the first step.
			spawner.maxSpawned.value = 2;
			spawner.spawnCount.value = 4;
			spawner.spawnImmediately.value = true;
			StandIn.Step();
			StateMachine spawned = Watch<SpawnTrigger>("Camp");

			Assert.Equal(1, Goblins());
			// The entry's default position resolves to the camp at (5, 0, 0).
			Assert.Equal(new Vector3(5, 0, 0), GameObject.Find("Goblin-0").transform.position);
			// After three seconds the alive limit of 2 holds the count at 2 rather than letting it
			// reach 4.
			StandIn.RunSeconds(3f);
			Assert.Equal(2, Goblins());
			Assert.Equal("Seen", spawned.CurrentStateName);

			// Killing Goblin-0 frees a slot, and the test expects 3 counted within two seconds.
			CombatTests.Run(CombatTests.Attack(hero, "Goblin-0", 10), hero);
			StandIn.RunSeconds(2f);
			Assert.Equal(3, Goblins());

			// While the camp is paused, destroying Goblin-1 is not refilled; TriggerSpawnerAction
			// still forces one spawn through the pause.
			PauseSpawnCampAction pause = Do<PauseSpawnCampAction>("Camp", a => { a.pause.value = true; a.revertOnStop = true; }, hero.gameObject);
			Object.Destroy(GameObject.Find("Goblin-1"));
			StandIn.RunSeconds(3f);
			Assert.Equal(2, Goblins());
			Do<TriggerSpawnerAction>("Camp", a => { }, camp.gameObject);
			Assert.Equal(3, Goblins());
			pause.Stop();
			StandIn.RunSeconds(3f);
			Assert.Equal(3, Goblins());

			// The test expects only one counted goblin after the camp's spawned things are
			// destroyed, then one more within three seconds, after which the spawner has stopped
			// running.
			Do<DestroySpawnCampSpawnedThingsAction>("Camp", a => { }, hero.gameObject);
			Assert.Equal(1, Goblins());
			StandIn.RunSeconds(3f);
			Assert.Equal(2, Goblins());
			Assert.False(spawner.IsRunning);
		}

		[Fact]
		public void ASpawnCampWhosePausedIsAHeldBoolPausesWhenItIsSetTrue()
		{
			CombatTests.Start();
			GameObject goblin = CombatTests.Fighter("Goblin", 5).gameObject;
			StandIn.MakePrefab(goblin);
			// The baseline is taken before the camp exists, and every later count is compared
			// against it.
			int none = Goblins();
			SpawnCampBehavior camp = Behave<SpawnCampBehavior>("Camp", Vector3.zero);
			GameObject machine = GameObject.Find("Camp");
			Scene.Child<BoolValueComponent>(machine, "resting");
			machine.AddComponent<ValueHolder>();
			// paused is a named reference to the camp's own held bool, so setting that bool pauses
			// the camp.
			camp.paused = ValueTests.Named<BoolValue>(CATargetType.Owner, "resting");
			SpawnerBehavior spawner = Scene.Child<SpawnerBehavior>(camp.gameObject, "Goblins");
			spawner.entries.Add(new SpawnEntry { weight = new FloatValue(1f), items = new GameObjectListValue(new List<GameObject> { goblin }), position = new CATargetPosition() });
			spawner.minInterval.value = spawner.maxInterval.value = 1f;
			StandIn.Step();

			SetBoolValueAction rest = new GameObject("Rest").AddComponent<SetBoolValueAction>();
			rest.value = ValueTests.Named<BoolValue>(CATargetType.Owner, "resting");
			rest.newValue = new BoolValue(true);
			// Setting the bool through an action run on the camp's object is expected to stop all
			// spawning for three seconds.
			InventoryTests.Run(rest, machine);
			StandIn.RunSeconds(3f);
			Assert.Equal(none, Goblins());
			Assert.True(camp.paused.GetValue(new CATContext(machine)));
		}

		[Fact]
		public void TheSpawnerActionsPauseTriggerAndClearTheSpawnersUnderTheirTarget()
		{
			CombatTests.Start();
			GameObject goblin = CombatTests.Fighter("Goblin", 5).gameObject;
			StandIn.MakePrefab(goblin);
			int none = Goblins();
			SpawnCampBehavior camp = Behave<SpawnCampBehavior>("Camp", new Vector3(5, 0, 0));
			SpawnerBehavior spawner = Scene.Child<SpawnerBehavior>(camp.gameObject, "Goblins");
			spawner.entries.Add(new SpawnEntry { weight = new FloatValue(1f), items = new GameObjectListValue(new List<GameObject> { goblin }), position = new CATargetPosition() });
			spawner.minInterval.value = spawner.maxInterval.value = 1f;
			spawner.maxSpawned.value = 5;
			spawner.spawnCount.value = 10;
			spawner.spawnImmediately.value = true;
			StandIn.Step();
			Assert.Equal(none + 1, Goblins());

			// Pausing the spawners under the camp holds the count at one more than the baseline
			// for three seconds.
			PauseSpawnerAction pause = Do<PauseSpawnerAction>("Camp", a => { a.pause.value = true; a.revertOnStop = true; }, camp.gameObject);
			StandIn.RunSeconds(3f);
			Assert.Equal(none + 1, Goblins());
			pause.Stop();
			// After resuming, one more goblin appears within 0.6 seconds.
			StandIn.RunSeconds(0.6f);
			Assert.Equal(none + 2, Goblins());

			// Clearing the spawner's spawned things brings the count back to the baseline, and
			// triggering the camp then spawns exactly one.
			Do<DestroySpawnerSpawnedThingsAction>("Camp", a => { }, camp.gameObject);
			Assert.Equal(none, Goblins());
			Do<TriggerSpawnCampAction>("Camp", a => { }, camp.gameObject);
			Assert.Equal(none + 1, Goblins());
		}

		static MovingPlatformBehavior Platform(string name, float y, params float[] xs)
		{
			MovingPlatformBehavior platform = Behave<MovingPlatformBehavior>(name, new Vector3(0, y, 0));
			// The collider goes on the machine object, which is the part that moves, so riders
			// rest on what actually travels.
			platform.GetComponentInParent<StateMachine>().gameObject.AddComponent<BoxCollider>();
			List<GameObject> points = new List<GameObject>();
			foreach (float x in xs)
			{
				GameObject point = new GameObject(name + " stop");
				point.transform.position = new Vector3(x, y, 0);
				points.Add(point);
			}
			// Each x becomes a waypoint at the platform's height y; for Ferry these are x = 0 and
			// x = 4.
			platform.waypoints.value = points;
			platform.speed.value = 2f;
			platform.pauseDuration.value = 0.5f;
			return platform;
		}

		[Fact]
		public void AMovingPlatformRidesItsWaypointsPausingAtEachCarryingItsRiderAndPausesUnderTheAction()
		{
			Scene.Start(typeof(EldeVia.Name.NameService));
			MovingPlatformBehavior ferry = Platform("Ferry", 0, 0, 4);
			ferry.pingPong.value = true;
			Transform deck = ferry.GetComponentInParent<StateMachine>().transform;
			GameObject rider = new GameObject("Rider", typeof(BoxCollider));
			rider.AddComponent<Rigidbody>().isKinematic = true;
			rider.transform.position = new Vector3(0, 1, 0);
			MovingPlatformBehavior lift = Platform("Lift", 10, 0, 0, 2);
			lift.loops.value = 1;
			MovingPlatformBehavior raft = Platform("Raft", 20, 0, 4);
			raft.pingPong.value = true;
			raft.loops.value = 2;
			raft.speed.value = 4f;
			Platform("Barge", 30, 0, 4).paused.value = true;
			StandIn.Step();

			StandIn.RunSeconds(1f);
			// At speed 2 the ferry covers two units in the first second, from 0 to about x = 2,
			// and the kinematic rider keeps the same x.
			Assert.InRange(deck.position.x, 1.9f, 2.1f);
			Assert.Equal(deck.position.x, rider.transform.position.x, 3);
			StandIn.RunSeconds(1.3f);
			// Four units take two seconds, so at 2.3 s the ferry is still in its 0.5 s pause at x
			// = 4.
			Assert.Equal(4f, deck.position.x, 3);
			StandIn.RunSeconds(1.2f);
			// The pause ends at 2.5 s; one second of travel back at speed 2 puts it near x = 2.
			Assert.InRange(deck.position.x, 1.8f, 2.2f);

			PauseMovingPlatformAction hold = Do<PauseMovingPlatformAction>("Ferry", a => { a.pause.value = true; a.revertOnStop = true; }, rider);
			float held = deck.position.x;
			StandIn.RunSeconds(1f);
			Assert.Equal(held, deck.position.x, 3);
			hold.Stop();
			// After release, half a second at speed 2 moves it one unit further back toward 0, to
			// about held - 1.
			StandIn.RunSeconds(0.5f);
			Assert.InRange(deck.position.x, held - 1.1f, held - 0.9f);
			Assert.Equal(deck.position.x, rider.transform.position.x, 3);

			StandIn.RunSeconds(6f);
			// With loops 1 the lift ends its waypoints at x = 2 and stops; the raft also stops
			// after its 2 loops, and the paused barge never leaves x = 0.
			Assert.False(lift.IsRunning);
			Assert.Equal(2f, lift.GetComponentInParent<StateMachine>().transform.position.x, 3);
			Assert.False(raft.IsRunning);
			Assert.Equal(0f, GameObject.Find("Barge").transform.position.x);
		}
	}
}
