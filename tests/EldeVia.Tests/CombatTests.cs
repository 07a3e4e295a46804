/*
 * Tests the combat components end to end. Start registers the services they use. Fighter builds a
 * character with Health, the four stats the damage stack reads and a CombatManager whose events
 * can be logged. Attack gives an attacker a fixed-amount DamageAction aimed at a character by
 * name. Each test runs a few frames, then runs actions directly through Run. It checks health, the
 * logged events in order, state machines watching combat triggers, and conditions asked from
 * another character.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.VirtualCurrencies;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.Loot;
using EldeVia.Name;
using EldeVia.Player;
using EldeVia.Storage;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Progression;
using EldeVia.RPG.Stats;
using Xunit;

namespace EldeVia.Tests
{
	public class CombatTests
	{
		internal static void Start()
		{
			// CombatService is registered together with the other services these tests touch;
			// VirtualCurrencyService is the one the final gold check asks for its amount.
			Scene.Start(typeof(NameService), typeof(LocalStorageService), typeof(PlayerService), typeof(PathingService), typeof(VirtualCurrencyService), typeof(CombatService));
		}

		/// <summary>The damage stack a designer builds: hit check, block, then armor.</summary>
		static DamageApplicationStack Stack()
		{
			// Each condition and action is a named child of the prefab and only names the stat it
			// reads; the stat values themselves come from each Fighter.
			GameObject prefab = StandIn.NewPrefab("Damage stack");
			DamageApplicationStack stack = prefab.AddComponent<DamageApplicationStack>();
			HitCheckCondition hit = Scene.Child<HitCheckCondition>(prefab, "Hit check");
			hit.accuracyStatName.value = "Accuracy";
			hit.dodgeStatName.value = "Dodge";
			Scene.Child<BlockCondition>(prefab, "Block").blockStatName.value = "Block";
			Scene.Child<ReduceDamageAction>(prefab, "Armor").reductionStatName.value = "Armor";
			return stack;
		}

		/// <summary>A character with Health (full), Accuracy, Dodge, Block and Armor, whose events are logged.</summary>
		internal static CombatManager Fighter(string name, float health, List<string> log = null, float accuracy = 1, float dodge = 0, float block = 0, float armor = 0)
		{
			GameObject go = new GameObject(name);
			// Value and maximum are both set to the given amount, so the character starts at full
			// health and healing is expected to stop there.
			FuelStat hp = Scene.Child<FuelStat>(go, "Health");
			hp.value = health;
			hp.maxValue = new FloatValue(health);
			Scene.Child<BaseStat>(go, "Accuracy").value = new FloatValue(accuracy);
			Scene.Child<BaseStat>(go, "Dodge").value = new FloatValue(dodge);
			Scene.Child<BaseStat>(go, "Block").value = new FloatValue(block);
			Scene.Child<BaseStat>(go, "Armor").value = new FloatValue(armor);
			// ValueHolder is where Health looks up the stat by its name.
			go.AddComponent<ValueHolder>();
			CombatManager combat = go.AddComponent<CombatManager>();
			combat.damageApplicationStack = Stack();
			// When a log is given, each listed event appends its own name, so the tests can
			// compare the exact order in which events fired.
			if (log != null)
				foreach (string evt in new[] { "OnHit", "OnMiss", "OnDodge", "OnBlock", "OnDeath", "OnLeftCombat", "OnHeal" })
				{
					string e = evt;
					combat.Subscribe(e, x => log.Add(e));
				}
			return combat;
		}

		internal static float Health(Component character)
		{
			// Gives -1 when no FuelStat named Health is found, so a broken setup shows up as a
			// wrong number instead of an exception.
			return character.GetComponent<ValueHolder>()["Health"] is FuelStat hp ? hp.value : -1;
		}

		/// <summary>The attacker's DamageAction on the named target, for amount.</summary>
		internal static DamageAction Attack(Component attacker, string target, float amount)
		{
			DamageAction bite = Scene.Child<DamageAction>(attacker.gameObject, "Attack " + target);
			bite.target = new CATarget(CATargetType.Named, target);
			// Equal minimum and maximum make the damage roll fixed, for example exactly 10 per
			// bite in the first test.
			bite.minDamageAmount = new FloatValue(amount);
			bite.maxDamageAmount = new FloatValue(amount);
			return bite;
		}

		internal static void Run(CATAction action, Component owner)
		{
			InventoryTests.Run(action, owner.gameObject);
		}

		static bool Check(CATCondition condition, Component owner, List<GameObject> found = null)
		{
			// The condition's result is unboxed to bool. The found list, when given, receives the
			// objects the condition matched; the combat target check reads it.
			return (bool)condition.Check(new CATContext(owner.gameObject), found ?? new List<GameObject>()).result;
		}

		static T Asking<T>(string about) where T : CATCondition
		{
			T condition = new GameObject("Ask").AddComponent<T>();
			// Set by reflection on the public field named target. GetField returns null for a type
			// without such a field, and SetValue would then throw NullReferenceException.
			typeof(T).GetField("target").SetValue(condition, new CATarget(CATargetType.Named, about));
			return condition;
		}

		/// <summary>A watcher that goes to "Hurt" when the wolf is hit and to "Dead" when it dies.</summary>
		static StateMachine Watcher()
		{
			StateMachine watcher = ConditionTriggerTests.Machine("Watcher", "Calm", "Hurt", "Dead");
			When<OnHitTrigger>(watcher.transform.Find("Calm").gameObject, "Hurt");
			When<OnDeathTrigger>(watcher.transform.Find("Hurt").gameObject, "Dead");
			return watcher;
		}

		static void When<T>(GameObject state, string next) where T : CATrigger
		{
			// The trigger sits on a child of a TriggeredAction in the given state, and a second
			// child of the same TriggeredAction sends the owner machine to the next state.
			TriggeredAction on = Scene.Child<TriggeredAction>(state, "On " + typeof(T).Name);
			T trigger = Scene.Child<T>(on.gameObject, typeof(T).Name);
			// Every watcher trigger here is aimed at the character named "Wolf".
			typeof(T).GetField("target").SetValue(trigger, new CATarget(CATargetType.Named, "Wolf"));
			ConditionTriggerTests.Send(on.gameObject, "Go " + next, CATargetType.Owner, next);
		}

		[Fact]
		public void DamageGoesThroughTheStackLowersHealthAndKillsGrantingExperience()
		{
			Start();
			List<string> log = new List<string>();
			CombatManager hero = Fighter("Hero", 50);
			ProgressionManager heroProgress = hero.gameObject.AddComponent<ProgressionManager>();
			// Armor 2 makes each 10-point bite take 8 health: 20 becomes 12, then 4, then 0.
			CombatManager wolf = Fighter("Wolf", 20, log, armor: 2);
			wolf.experienceToGrantOnDeath = new IntegerValue(50);
			// One second without a hit ends combat, which the 2.5-second run below exceeds.
			wolf.leaveCombatAfter = new FloatValue(1);
			// Its pelt money is looted by its killer when it dies.
			wolf.autoLootOnDeath = new BoolValue(true);
			wolf.gameObject.AddComponent<InteractionManager>();
			LootInteraction loot = Scene.Child<LootInteraction>(wolf.gameObject, "Loot");
			loot.target = new CATarget(CATargetType.Owner);
			loot.minimumRollCount.value = loot.maximumRollCount.value = 1;
			loot.lootTable.value = new GameObject("Table").AddComponent<WeightedLootTable>();
			VirtualCurrencyLootItem pelt = Scene.Child<VirtualCurrencyLootItem>(loot.lootTable.value.gameObject, "Pelt money");
			pelt.weight.value = 1;
			pelt.currencyName.value = "gold";
			pelt.minAmount.value = pelt.maxAmount.value = 7;
			StateMachine watcher = Watcher();
			StateMachine fighting = QuestTests.Watcher<InCombatTrigger>(t => t.target = new CATarget(CATargetType.Named, "Wolf"));
			DamageAction bite = Attack(hero, "Wolf", 10);
			StandIn.RunFrames(3);

			Run(bite, hero);
			Assert.Equal(12f, Health(wolf));
			Assert.Equal(new[] { "OnHit" }, log);
			Assert.Equal("Hurt", watcher.CurrentStateName);
			// The InCombatTrigger watcher is expected to reach "Seen" only after two more frames,
			// whereas the OnHit watcher changed state at once.
			StandIn.RunFrames(2);
			Assert.Equal("Seen", fighting.CurrentStateName);
			Assert.True(Check(Asking<InCombatCondition>("Wolf"), hero));
			List<GameObject> targets = new List<GameObject>();
			Assert.True(Check(Asking<CombatTargetCondition>("Wolf"), hero, targets));
			// The only object found for the wolf is the hero, the character that hit it.
			Assert.Equal(new[] { hero.gameObject }, targets);

			// Out of combat once the delay has passed without a hit.
			StandIn.RunSeconds(2.5f);
			Assert.False(Check(Asking<InCombatCondition>("Wolf"), hero));
			Assert.Equal(new[] { "OnHit", "OnLeftCombat" }, log);

			Run(bite, hero);
			Run(bite, hero);
			Assert.Equal(0f, Health(wolf));
			Assert.False(wolf.IsAlive);
			Assert.False(Check(Asking<IsAliveCondition>("Wolf"), hero));
			// The killing bite logs OnHit and then OnDeath, and death also takes the wolf out of
			// combat, hence a second OnLeftCombat. Health stops at 0 rather than going to -4.
			Assert.Equal(new[] { "OnHit", "OnLeftCombat", "OnHit", "OnHit", "OnDeath", "OnLeftCombat" }, log);
			Assert.Equal("Dead", watcher.CurrentStateName);
			// The wolf's 50 experience goes to its killer's ProgressionManager.
			Assert.Equal(50, heroProgress.experience);
			StandIn.RunFrames(3);
			// The autoloot roll is exactly 7 gold, and it is expected in the currency service
			// after three more frames.
			Assert.Equal(7, Conductor.GetConductor().GetLocalServiceByInterface<IVirtualCurrencyService>().GetAmount("gold"));
		}

		[Fact]
		public void AMissADodgeAndABlockLeaveHealthAsItWasAndRunTheElseActions()
		{
			Start();
			List<string> log = new List<string>();
			// Accuracy 0 makes the clumsy attacker miss, while dodge 1 and block 1 make hits on
			// the ghost and the knight avoided, through the stack's hit check and block steps.
			CombatManager clumsy = Fighter("Clumsy", 50, accuracy: 0);
			CombatManager hero = Fighter("Hero", 50);
			CombatManager ghost = Fighter("Ghost", 20, log, dodge: 1);
			CombatManager knight = Fighter("Knight", 20, log, block: 1);
			CombatManager wolf = Fighter("Wolf", 20, log);
			// Each watcher listens for one avoidance trigger on its own target and is expected to
			// reach "Seen" two frames after the attacks.
			StateMachine sawMiss = QuestTests.Watcher<OnMissTrigger>(t => t.target = new CATarget(CATargetType.Named, "Wolf"));
			StateMachine sawDodge = QuestTests.Watcher<OnDodgeTrigger>(t => t.target = new CATarget(CATargetType.Named, "Ghost"));
			StateMachine sawBlock = QuestTests.Watcher<OnBlockTrigger>(t => t.target = new CATarget(CATargetType.Named, "Knight"));
			StandIn.RunFrames(3);

			Run(Attack(clumsy, "Wolf", 10), clumsy);
			Run(Attack(hero, "Ghost", 10), hero);
			DamageAction onKnight = Attack(hero, "Knight", 10);
			StateMachine missed = ConditionTriggerTests.Machine("Missed", "No", "Yes");
			// Only the attack on the knight gets this else child, so the Missed machine reaching
			// "Yes" shows that the blocked hit ran it.
			ChangeStateAction elseSay = Scene.Child<ChangeStateAction>(onKnight.gameObject, "Else say yes");
			elseSay.target = new CATarget(CATargetType.Named, "Missed");
			elseSay.stateName.value = "Yes";
			StandIn.RunFrames(2);
			Run(onKnight, hero);

			Assert.Equal(new[] { "OnMiss", "OnDodge", "OnBlock" }, log);
			// None of the avoided attacks changes health: all three characters stay at 20.
			Assert.Equal(new[] { 20f, 20f, 20f }, new[] { Health(wolf), Health(ghost), Health(knight) });
			Assert.Equal("Yes", missed.CurrentStateName);
			StandIn.RunFrames(2);
			Assert.Equal(new[] { "Seen", "Seen", "Seen" }, new[] { sawMiss.CurrentStateName, sawDodge.CurrentStateName, sawBlock.CurrentStateName });
			// Without the avoidance rolls the hit lands.
			onKnight.canBlock = new BoolValue(false);
			Run(onKnight, hero);
			// With blocking off and no armor, the knight takes the full 10: 20 - 10 = 10.
			Assert.Equal(10f, Health(knight));
		}

		[Fact]
		public void HealingStopsAtTheMaximumResurrectingRevivesAndTargetsAreSetButNotOnTheDead()
		{
			Start();
			List<string> log = new List<string>();
			CombatManager hero = Fighter("Hero", 50);
			CombatManager wolf = Fighter("Wolf", 20, log);
			HealAction heal = Scene.Child<HealAction>(hero.gameObject, "Heal");
			heal.target = new CATarget(CATargetType.Named, "Wolf");
			heal.minHealAmount = new FloatValue(5);
			heal.maxHealAmount = new FloatValue(5);
			StateMachine sawHeal = QuestTests.Watcher<OnHealTrigger>(t => t.target = new CATarget(CATargetType.Named, "Wolf"));
			StandIn.RunFrames(3);

			Run(Attack(hero, "Wolf", 12), hero);
			Run(heal, hero);
			// 20 - 12 = 8, then a heal of 5 gives 13.
			Assert.Equal(13f, Health(wolf));
			heal.maxHealAmount = heal.minHealAmount = new FloatValue(100);
			Run(heal, hero);
			// A heal of 100 on 13 is capped at the maximum of 20; both heals still log OnHeal.
			Assert.Equal(20f, Health(wolf));
			Assert.Equal(new[] { "OnHit", "OnHeal", "OnHeal" }, log);
			StandIn.RunFrames(2);
			Assert.Equal("Seen", sawHeal.CurrentStateName);

			SetCombatTargetAction aim = Scene.Child<SetCombatTargetAction>(hero.gameObject, "Aim");
			aim.target = new CATarget(CATargetType.Owner);
			aim.combatTarget = new CATarget(CATargetType.Named, "Wolf");
			Run(aim, hero);
			// The action runs on its owner target, the hero, and makes the wolf the hero's combat
			// target.
			Assert.Same(wolf.gameObject, hero.target.GetValue(new CATContext(hero.gameObject)));

			// Clicking the wolf targets it, until it is dead; its death clears the hero's target.
			CombatTargetInteraction click = wolf.gameObject.AddComponent<CombatTargetInteraction>();
			click.targeter = new CATarget(CATargetType.Named, "Hero");
			click.target = new CATarget(CATargetType.Owner);
			// The interaction is checked in the wolf's context; its targeter finds the hero by
			// name.
			CATContext byHero = new CATContext(wolf.gameObject);
			Assert.True((bool)click.CanInteract(byHero).result);
			Run(Attack(hero, "Wolf", 100), hero);
			Assert.False(wolf.IsAlive);
			// Killing the wolf clears the hero's target, and the click is then refused on the dead
			// wolf.
			Assert.Null(hero.target.GetValue(byHero));
			Assert.False((bool)click.CanInteract(byHero).result);

			RessurectAction raise = Scene.Child<RessurectAction>(hero.gameObject, "Raise");
			raise.target = new CATarget(CATargetType.Named, "Wolf");
			Run(raise, hero);
			// Resurrecting makes the wolf alive again, so the click is allowed once more and sets
			// the hero's target back to the wolf.
			Assert.True(wolf.IsAlive);
			Assert.True((bool)click.CanInteract(byHero).result);
			click.Interact(byHero);
			Assert.Same(wolf.gameObject, hero.target.GetValue(byHero));
		}
	}
}
