/*
 * Exercises NPC behaviours in a simulated scene, checking where they take the NPCs rather than
 * how. Each test builds movers that travel by a StraightLinePathingManager and attaches a
 * behaviour as a child aimed at its owner. It lets the scene run three frames, runs the behaviour
 * with the NPC as context, and then advances simulated time. Positions, health or spawned children
 * are then checked against what the behaviour should produce. Named targets such as "A" or "Hero"
 * are found by object name, so those names must stay unique within a test.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Abilities;
using EldeVia.RPG.AttackSlot;
using EldeVia.RPG.Combat;
using EldeVia.RPG.Interactions;
using EldeVia.RPG.NPCs;
using Xunit;

namespace EldeVia.Tests
{
	public class NpcTests
	{
		/// <summary>
		/// Makes a named object at a position that moves through its StraightLinePathingManager at
		/// the given speed, 4 by default; the behaviours under test steer it through that manager.
		/// </summary>
		static GameObject Walker(string name, Vector3 at, float speed = 4)
		{
			GameObject go = new GameObject(name);
			go.transform.position = at;
			go.AddComponent<StraightLinePathingManager>().speed = speed;
			return go;
		}

		/// <summary>
		/// Adds behaviour T as a child named after its type and aims its public "target" field at
		/// the owner through reflection, so one helper serves every behaviour type; a type without
		/// such a field makes GetField return null and SetValue throw.
		/// </summary>
		static T Behaviour<T>(GameObject npc) where T : CATAction
		{
			T behaviour = Scene.Child<T>(npc, typeof(T).Name);
			typeof(T).GetField("target").SetValue(behaviour, new CATarget(CATargetType.Owner));
			return behaviour;
		}

		static PatrolPoint Point(string name, Vector3 at)
		{
			PatrolPoint point = new GameObject(name).AddComponent<PatrolPoint>();
			point.transform.position = at;
			return point;
		}

		/// <summary>
		/// True only if the NPC comes within 0.1 of the place before RunUntil's budget of 300 runs
		/// out.
		/// </summary>
		static bool Reaches(GameObject npc, Vector3 place)
		{
			return StandIn.RunUntil(() => (npc.transform.position - place).magnitude < 0.1f, 300);
		}

		[Fact]
		public void NpcsPatrolWanderFollowAndFleeThroughThePathingManager()
		{
			CombatTests.Start();
			PatrolPoint a = Point("A", new Vector3(5, 0, 0)), b = Point("B", new Vector3(5, 0, 5));
			// A and B name each other as next points, so the guard should loop A, B, A, which the
			// three Reaches checks below follow in that order.
			a.nextPatrolPoints.value = new List<GameObject> { b.gameObject };
			b.nextPatrolPoints.value = new List<GameObject> { a.gameObject };
			GameObject guard = Walker("Guard", Vector3.zero);
			Behaviour<PatrolBehavior>(guard).firstPatrolPoint = new CATarget(CATargetType.Named, "A");
			GameObject sheep = Walker("Sheep", new Vector3(-20, 0, 0));
			WanderBehavior wander = Behaviour<WanderBehavior>(sheep);
			// Each wander move covers 1 to 2 units and stays within 3 of home, and home is the
			// sheep's own position.
			wander.minDistancePerMove = new FloatValue(1);
			wander.maxDistancePerMove = new FloatValue(2);
			wander.useHomePosition = new BoolValue(true);
			wander.homePosition = new CATargetPosition { type = CATargetType.Owner };
			wander.maxDistanceFromHome = new FloatValue(3);
			wander.is2D = new BoolValue(false);
			GameObject hero = Walker("Hero", new Vector3(0, 0, -20));
			GameObject dog = Walker("Dog", new Vector3(0, 0, -25), 6);
			FollowBehavior follow = Behaviour<FollowBehavior>(dog);
			follow.followTarget = new CATarget(CATargetType.Named, "Hero");
			follow.distance = new FloatValue(2);
			GameObject rabbit = Walker("Rabbit", new Vector3(0, 0, -17), 6);
			FleeBehavior flee = Behaviour<FleeBehavior>(rabbit);
			flee.fleeTarget = new CATarget(CATargetType.Named, "Hero");
			flee.distance = new FloatValue(8);
			// Lets the new objects pass their startup frames before any behaviour runs.
			StandIn.RunFrames(3);
			// The guard's behaviour is fetched from its children; every behaviour runs with its
			// parent, the NPC, as the context owner.
			foreach (CATAction behaviour in new CATAction[] { guard.GetComponentInChildren<PatrolBehavior>(), wander, follow, flee })
				behaviour.Run(new CATContext(behaviour.transform.parent.gameObject));

			Assert.True(Reaches(guard, a.transform.position));
			Assert.True(Reaches(guard, b.transform.position));
			Assert.True(Reaches(guard, a.transform.position));
			// The sheep wanders off its spot.
			Assert.NotEqual(new Vector3(-20, 0, 0), sheep.transform.position);
			// The check above passes on the slightest drift; this one needs the sheep to get more
			// than 0.5 from where it began.
			Assert.True(StandIn.RunUntil(() => (sheep.transform.position - new Vector3(-20, 0, 0)).magnitude > 0.5f, 300));
			// The dog keeps 2 from the hero, the rabbit runs to 8 away.
			hero.GetComponent<StraightLinePathingManager>().Destination = new Vector3(10, 0, -20);
			StandIn.RunSeconds(6f);
			// 1.5 to 2.5 allows half a unit either side of the follow distance of 2.
			Assert.InRange((dog.transform.position - hero.transform.position).magnitude, 1.5f, 2.5f);
			Assert.True((rabbit.transform.position - hero.transform.position).magnitude >= 7.5f);
		}

		[Fact]
		public void AWandererGoesOnToTheNextPointThatAPatrolPointNames()
		{
			CombatTests.Start();
			PatrolPoint a = Point("A", new Vector3(5, 0, 0)), b = Point("B", new Vector3(-5, 0, 0)), c = Point("C", new Vector3(0, 0, 5));
			a.nextPatrolPoints.value = new List<GameObject> { c.gameObject };
			b.nextPatrolPoints.value = new List<GameObject> { c.gameObject };
			GameObject sheep = Walker("Sheep", Vector3.zero);
			WanderBehavior wander = Behaviour<WanderBehavior>(sheep);
			// Only A and B are drawn at random; C is reached only as their next point.
			wander.patrolPoints.value = new List<GameObject> { a.gameObject, b.gameObject };
			StandIn.RunFrames(3);
			wander.Run(new CATContext(sheep));
			Assert.True(Reaches(sheep, c.transform.position));
		}

		[Fact]
		public void AnAttackerGetsToItsSlotAndCastsItsAttackEveryInterval()
		{
			AbilityService service = AbilityTests.Start();
			Ability bite = AbilityTests.Bolt(service, "Bite", 5, 0, 0, 0);
			// A range of 2 covers the slot's distance of 1.5, so the wolf can bite from its slot.
			bite.maxRange = new FloatValue(2);
			bite.triggersGlobalCooldown = new BoolValue(false);
			AbilityManager wolf = AbilityTests.Caster("Wolf", 10, "Bite");
			wolf.attackAbility = new StringValue("Bite");
			// The wolf starts 10 out on z; the slot it should reach is at z 1.5, so it walks 8.5
			// at speed 5, about 1.7 seconds, well inside the 3 seconds run below.
			wolf.transform.position = new Vector3(0, 0, 10);
			wolf.gameObject.AddComponent<StraightLinePathingManager>().speed = 5;
			CombatManager hero = CombatTests.Fighter("Hero", 40);
			hero.gameObject.AddComponent<AttackSlotManager>().distance = 1.5f;
			AttackBehavior attack = Behaviour<AttackBehavior>(wolf.gameObject);
			attack.attackTarget = new CATarget(CATargetType.Named, "Hero");
			attack.interval = new FloatValue(1);
			attack.faceTargetSpeed = new FloatValue(0f);
			StandIn.RunFrames(3);
			attack.Run(new CATContext(wolf.gameObject));

			StandIn.RunSeconds(3f);
			Assert.True((wolf.transform.position - new Vector3(0, 0, 1.5f)).magnitude < 0.2f);
			float after3 = CombatTests.Health(hero);
			Assert.True(after3 < 40f);
			// With an interval of 1, 2.1 seconds give at least two more bites, which together must
			// take at least 10 more health.
			StandIn.RunSeconds(2.1f);
			Assert.True(CombatTests.Health(hero) <= after3 - 10f);
			StandIn.RunSeconds(10f);
			// Ten more seconds kill the hero, and the attack behaviour is expected to stop running
			// once its target is dead.
			Assert.False(hero.IsAlive);
			Assert.False(attack.IsRunning);
		}

		[Fact]
		public void AnIndicatorShowsOverTheCharacterWhileThePlayerIsNear()
		{
			CombatTests.Start();
			GameObject merchant = new GameObject("Merchant");
			merchant.AddComponent<InteractionManager>();
			Interaction talk = Scene.Child<Interaction>(merchant, "Talk");
			// The indicator's object comes from the Talk interaction's type prefab; Unity names an
			// instantiated copy "Bubble(Clone)", which is what the checks look for.
			talk.interactionType = StandIn.NewPrefab("Talk type").AddComponent<InteractionType>();
			talk.interactionType.prefab.value = StandIn.NewPrefab("Bubble");
			GameObject hero = new GameObject("Hero");
			hero.transform.position = new Vector3(20, 0, 0);
			OverHeadIndicatorBehavior indicator = Behaviour<OverHeadIndicatorBehavior>(merchant);
			// Shown only while the Hero is within 5: the hero at x 20 is out of range, at x 2 in
			// range.
			indicator.displayTrigger = IndicatorDisplayTrigger.Proximity;
			indicator.proximityTargets = new CATarget(CATargetType.Named, "Hero");
			indicator.proximityRange = new FloatValue(5);
			StandIn.RunFrames(3);
			indicator.Run(new CATContext(merchant));

			// Each 1.5-second run gives the proximity check time to notice the hero's new
			// position.
			StandIn.RunSeconds(1.5f);
			Assert.Null(merchant.transform.Find("Bubble(Clone)"));
			hero.transform.position = new Vector3(2, 0, 0);
			StandIn.RunSeconds(1.5f);
			Assert.NotNull(merchant.transform.Find("Bubble(Clone)"));
			hero.transform.position = new Vector3(20, 0, 0);
			StandIn.RunSeconds(1.5f);
			Assert.Null(merchant.transform.Find("Bubble(Clone)"));
			// Stopped while shown, the indicator goes.
			hero.transform.position = new Vector3(2, 0, 0);
			StandIn.RunSeconds(1.5f);
			Assert.NotNull(merchant.transform.Find("Bubble(Clone)"));
			indicator.Stop();
			StandIn.RunSeconds(1.5f);
			Assert.Null(merchant.transform.Find("Bubble(Clone)"));
		}
	}
}
