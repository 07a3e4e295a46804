/*
 * Tests for threat: a ThreatManager's list is fed by combat and by revertible threat actions, and
 * the tests read it through the biggest-threat and list actions. They check the IsThreatened
 * condition across several guards and its trigger on the top threat. They also check
 * ThreatSensingBehavior, which uses faction dispositions to find hostiles by vision, hearing or
 * proximity and moves a guard to its attack state. Global values are reset before the query
 * actions write to them.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Factions;
using EldeVia.RPG.ThreatLists;
using Xunit;

namespace EldeVia.Tests
{
	public class ThreatTests
	{
		/// <summary>
		/// The fields are set by name through reflection, so every T used must have public fields
		/// named target, source and amount, or SetValue throws; the action runs at once, and Stop
		/// undoes it.
		/// </summary>
		static T On<T>(Component guard, string target, float amount) where T : CATRevertOnStopAction
		{
			T action = Scene.Child<T>(guard.gameObject, typeof(T).Name);
			typeof(T).GetField("target").SetValue(action, new CATarget(CATargetType.Owner));
			typeof(T).GetField("source").SetValue(action, new CATarget(CATargetType.Named, target));
			typeof(T).GetField("amount").SetValue(action, new FloatValue(amount));
			action.revertOnStop = true;
			action.Run(new CATContext(guard.gameObject));
			return action;
		}

		static GameObject Biggest(ThreatManager guard)
		{
			GetBiggestThreatAction get = Scene.Child<GetBiggestThreatAction>(guard.gameObject, "Get biggest");
			get.target = new CATarget(CATargetType.Owner);
			get.storeIn = new ValueReference(CATargetType.Global) { referenceName = "biggest" };
			// The global slot is replaced before each query, so an earlier result cannot be read
			// back.
			ValueHolder.Globals["biggest"] = new GameObjectValue();
			get.Run(new CATContext(guard.gameObject));
			return (GameObject)ValueHolder.Globals["biggest"].GetGenericValue(new CATContext(guard.gameObject));
		}

		[Fact]
		public void ThreatComesFromCombatAndActionsIsRevertedAndDropsOnDeath()
		{
			CombatTests.Start();
			CombatManager guardFighter = CombatTests.Fighter("Guard", 50);
			ThreatManager guard = guardFighter.gameObject.AddComponent<ThreatManager>();
			guard.threatWhenAttacked = new FloatValue(10);
			guard.threatWhenThreatened = new FloatValue(5);
			CombatManager wolf = CombatTests.Fighter("Wolf", 20);
			CombatTests.Fighter("Bear", 20);
			CombatManager hero = CombatTests.Fighter("Hero", 50);
			StandIn.RunFrames(3);

			CombatTests.Run(CombatTests.Attack(wolf, "Guard", 1), wolf);
			// A single attack by the wolf puts it at 15 on the guard's list.
			Assert.Equal(15f, guard.GetThreat(wolf.gameObject));
			AddThreatAction roar = On<AddThreatAction>(guard, "Bear", 30);
			// The roar gives the bear 30, above the wolf's 15, making it the top threat.
			Assert.Equal(30f, guard.TopThreatAmount);
			Assert.Equal("Bear", Biggest(guard).name);
			// The guard turns on its biggest threat and lists its threats, highest first.
			TargetBiggestThreatAction turn = Scene.Child<TargetBiggestThreatAction>(guard.gameObject, "Turn on it");
			turn.target = new CATarget(CATargetType.Owner);
			turn.storeIn = new ValueReference(CATargetType.Global) { referenceName = "turned" };
			// Under TargetBiggestThreatAction, Targeted is the chosen threat, so the guard's
			// combat target becomes the bear.
			SetCombatTargetAction aim = Scene.Child<SetCombatTargetAction>(turn.gameObject, "Aim");
			aim.target = new CATarget(CATargetType.Owner);
			aim.combatTarget = new CATarget(CATargetType.Targeted);
			CombatTests.Run(turn, guard);
			Assert.Equal("Bear", ((GameObject)guardFighter.target.GetValue(new CATContext(guard.gameObject))).name);
			Assert.Equal("Bear", ((GameObject)ValueHolder.Globals["turned"].GetGenericValue(new CATContext(guard.gameObject))).name);
			GetThreatListAction list = Scene.Child<GetThreatListAction>(guard.gameObject, "List");
			list.target = new CATarget(CATargetType.Owner);
			list.storeIn = new ValueReference(CATargetType.Global) { referenceName = "threats" };
			ValueHolder.Globals["threats"] = new GameObjectListValue();
			list.Run(new CATContext(guard.gameObject));
			// The list is ordered from highest: bear 30, then wolf 15.
			Assert.Equal(new[] { "Bear", "Wolf" }, ((List<GameObject>)ValueHolder.Globals["threats"].GetGenericValue(new CATContext(guard.gameObject))).ConvertAll(g => g.name));
			roar.Stop();
			// Stopping the roar removes the bear's entry, leaving the wolf on top.
			Assert.Equal("Wolf", Biggest(guard).name);

			SetThreatAction calm = On<SetThreatAction>(guard, "Wolf", 2);
			Assert.Equal(2f, guard.GetThreat(wolf.gameObject));
			calm.Stop();
			// SetThreat replaced 15 with 2, and stopping it restores 15.
			Assert.Equal(15f, guard.GetThreat(wolf.gameObject));
			On<RemoveThreatAction>(guard, "Wolf", 5).revertOnStop = false;
			// Removing 5 from 15 leaves 10.
			Assert.Equal(10f, guard.GetThreat(wolf.gameObject));
			// Removing threat from one who is not on the list changes nothing.
			On<RemoveThreatAction>(guard, "Hero", 5).revertOnStop = false;

			CombatTests.Run(CombatTests.Attack(hero, "Wolf", 100), hero);
			// The bear, whose entry went with the roar, does not come back on the list when it dies.
			CombatTests.Run(CombatTests.Attack(hero, "Bear", 100), hero);
			// The wolf dies, and the bear, no longer listed, does not come back, so the list ends
			// empty.
			Assert.Empty(guard.Threats);
		}

		[Fact]
		public void AThreatConditionOnAllGuardsFailsWhileOneIsThreatenedByNoSource()
		{
			Scene.Start(typeof(NameService));
			ThreatManager calm = new GameObject("Calm guard").AddComponent<ThreatManager>();
			ThreatManager alarmed = new GameObject("Alarmed guard").AddComponent<ThreatManager>();
			GameObject wolf = new GameObject("Wolf") { tag = "Beast" };
			GameObject bear = new GameObject("Bear") { tag = "Beast" };
			StandIn.RunFrames(3);
			alarmed.AddThreat(wolf, 20);
			alarmed.AddThreat(bear, 20);
			IsThreatenedCondition threatened = new GameObject("All threatened").AddComponent<IsThreatenedCondition>();
			threatened.target = new CATarget(CATargetType.Targeted);
			threatened.source = new CATarget(CATargetType.Tagged, "Beast");
			threatened.threat = new FloatValue(10);
			threatened.evaluationRequirement = EvaluationRequirement.All;
			// The condition's Targeted set is the two guards passed in this context.
			CATContext guards = new CATContext(threatened.gameObject, new List<GameObject> { calm.gameObject, alarmed.gameObject });

			// The calm guard has no threat at all, so under All the check fails.
			Assert.False((bool)threatened.Check(guards, new List<GameObject>()).result);
			calm.AddThreat(wolf, 20);
			// The calm guard holds only the wolf at 20, above 10, and that is enough: All applies
			// across guards, not across sources.
			Assert.True((bool)threatened.Check(guards, new List<GameObject>()).result);

			// A trigger on the top threat hears a new source set above the rest at once.
			IsThreatenedTrigger topped = new GameObject("Topped").AddComponent<IsThreatenedTrigger>();
			topped.target = new CATarget(CATargetType.Targeted);
			topped.source = new CATarget(CATargetType.None);
			topped.threat = new FloatValue(30);
			List<bool> fired = new List<bool>();
			// No frames run between SetThreat and the assertion, so the trigger hears the boar's
			// 40, above 30, during the call itself.
			topped.StartListening(new CATContext(topped.gameObject, new List<GameObject> { alarmed.gameObject }), (trigger, value, targets) => fired.Add(value));
			alarmed.SetThreat(new GameObject("Boar"), 40);
			Assert.Equal(new[] { true }, fired);
		}

		static FactionManager Member(GameObject go, string faction, int towardWolves)
		{
			FactionManager member = go.AddComponent<FactionManager>();
			member.factionDispositions.Add(new FactionDisposition { name = faction, disposition = 100 });
			// Members rate their own faction at 100; those outside Wolves also get a disposition
			// toward Wolves.
			if (faction != "Wolves")
				member.factionDispositions.Add(new FactionDisposition { name = "Wolves", disposition = towardWolves });
			return member;
		}

		/// <summary>A guard at (0,0,0) facing +z, sensing through vision and hearing, attacking at threat 10.</summary>
		static StateMachine Guard(string name, float turn)
		{
			// A turn of 0 faces +z and a turn of 180 faces -z; the guard is hostile to Wolves at
			// -100.
			StateMachine guard = ConditionTriggerTests.Machine(name, "Idle", "Attack");
			guard.transform.rotation = Quaternion.Euler(0, turn, 0);
			guard.gameObject.AddComponent<ThreatManager>();
			Member(guard.gameObject, "Guards", -100);
			ThreatSensingBehavior sense = Scene.Child<ThreatSensingBehavior>(guard.gameObject, "Senses");
			sense.target = new CATarget(CATargetType.Owner);
			// With checks every 0.2 seconds, each half second run below covers at least two
			// checks.
			sense.checkFrequency = new FloatValue(0.2f);
			sense.baseThreatMod = new FloatValue(1);
			sense.enableVision = new BoolValue(true);
			sense.visionRange = new FloatValue(10);
			sense.fieldOfView = new FloatValue(60);
			sense.visionThreatMod = new FloatValue(1);
			sense.visualThreatFadeTime = new FloatValue(10);
			sense.enableHearing = new BoolValue(true);
			sense.hearingRange = new FloatValue(10);
			sense.hearingThreatMod = new FloatValue(1);
			sense.hearingThreatFadeTime = new FloatValue(10);
			sense.threatenedAtLevel = new FloatValue(5);
			sense.attackAtLevel = new FloatValue(10);
			sense.defaultStateName.value = "Idle";
			sense.attackStateName.value = "Attack";
			return guard;
		}

		[Fact]
		public void ASensingGuardSeesAHostileInItsConeHearsOneBehindAndAttacks()
		{
			Scene.Start(typeof(NameService), typeof(FactionService));
			GameObject wolf = new GameObject("Wolf", typeof(SphereCollider));
			// The wolf is 5 ahead on +z, within the ranges of 10 and straight ahead of a guard
			// facing +z.
			wolf.transform.position = new Vector3(0, 0, 5);
			Member(wolf, "Wolves", 0);
			StateMachine watching = Guard("Watching guard", 0);
			// Turned 180, this guard has the wolf directly behind it, outside its 60-degree cone.
			StateMachine turned = Guard("Turned guard", 180);
			StandIn.RunFrames(3);
			watching.transform.Find("Senses").GetComponent<ThreatSensingBehavior>().Run(new CATContext(watching.gameObject));
			turned.transform.Find("Senses").GetComponent<ThreatSensingBehavior>().Run(new CATContext(turned.gameObject));
			StandIn.RunSeconds(0.5f);

			Assert.Equal("Attack", watching.CurrentStateName);
			Assert.Equal(50f, watching.GetComponent<ThreatManager>().GetThreat(wolf));
			// Behind its back the wolf is not seen, until it makes a sound.
			Assert.Equal("Idle", turned.CurrentStateName);
			Assert.Equal(0f, turned.GetComponent<ThreatManager>().GetThreat(wolf));
			// The sound event on the wolf's FactionManager reaches the guard within its hearing
			// range, even though it cannot see the wolf.
			wolf.GetComponent<FactionManager>().FireEvent("OnMakeSound");
			StandIn.RunSeconds(0.5f);
			Assert.Equal(50f, turned.GetComponent<ThreatManager>().GetThreat(wolf));
			Assert.Equal("Attack", turned.CurrentStateName);

			// One sensing action over two guards that both see the wolf: each holds the threat it sees.
			StateMachine left = Guard("Left guard", 0), right = Guard("Right guard", 0);
			left.tag = right.tag = "Pair";
			left.transform.Find("Senses").GetComponent<ThreatSensingBehavior>().target = new CATarget(CATargetType.Tagged, "Pair");
			// Right has no senses of its own, so the threat it holds comes from Left's behavior,
			// which targets every object tagged Pair.
			Object.DestroyImmediate(right.transform.Find("Senses").gameObject);
			StandIn.RunSeconds(0.5f);
			Assert.Equal(50f, left.GetComponent<ThreatManager>().GetThreat(wolf));
			Assert.Equal(50f, right.GetComponent<ThreatManager>().GetThreat(wolf));
		}

		[Fact]
		public void AGuardSensingByProximityAttacksTheSameWolfOnceItComesClose()
		{
			Scene.Start(typeof(NameService), typeof(FactionService));
			GameObject wolf = new GameObject("Wolf", typeof(SphereCollider));
			wolf.transform.position = new Vector3(0, 0, 9.2f);
			Member(wolf, "Wolves", 0);
			StateMachine guard = Guard("Guard", 0);
			ThreatSensingBehavior sense = guard.transform.Find("Senses").GetComponent<ThreatSensingBehavior>();
			sense.enableVision = new BoolValue(false);
			sense.enableHearing = new BoolValue(false);
			// Only proximity is on, so neither sight nor sound can raise the threat.
			sense.enableProximity = new BoolValue(true);
			sense.proximityRange = new FloatValue(10);
			sense.proximityThreatMod = new FloatValue(1);
			sense.proximityThreatFadeTime = new FloatValue(10);
			StandIn.RunFrames(3);
			sense.Run(new CATContext(guard.gameObject));
			StandIn.RunSeconds(0.5f);
			// Near the edge of its range the wolf only threatens the guard.
			Assert.Equal("Idle", guard.CurrentStateName);

			// The behavior is not run again; its ongoing checks pick up the wolf's new position.
			wolf.transform.position = new Vector3(0, 0, 5);
			StandIn.RunSeconds(0.5f);
			Assert.Equal(50f, guard.GetComponent<ThreatManager>().GetThreat(wolf));
			Assert.Equal("Attack", guard.CurrentStateName);
		}
	}
}
