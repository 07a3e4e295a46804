/*
 * Tests the attack slot manager placed on a target. Attackers reserve slots around the target at a
 * set distance until the slots run out, and a trigger and a condition report when one frees up.
 * Actions then either place attackers on their slots or navigate them there. Reserve runs a
 * ReserveAttackSlotAction with the attacker as owner against the object named Boss, and the
 * assertions read slot positions and indices back from the manager. With distance 2 around
 * (10,0,0), the first two slots handed out sit at (10,0,2) and (10,0,-2).
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using EldeVia.RPG.AttackSlot;
using Xunit;

namespace EldeVia.Tests
{
	public class AttackSlotTests
	{
		/// <summary>
		/// Adds a component as a child object named after its type.
		/// </summary>
		static T Action<T>(GameObject owner) where T : Component
		{
			return Scene.Child<T>(owner, typeof(T).Name);
		}

		/// <summary>
		/// The attacker is the context owner; the target is resolved by the name Boss.
		/// </summary>
		static void Reserve(GameObject wolf)
		{
			ReserveAttackSlotAction reserve = Action<ReserveAttackSlotAction>(wolf);
			reserve.attacker = new CATarget(CATargetType.Owner);
			reserve.target = new CATarget(CATargetType.Named, "Boss");
			reserve.Run(new CATContext(wolf));
		}

		[Fact]
		public void EachAttackerGetsItsOwnSlotUntilTheyAreTakenAndTheTriggerAnswersWhenOneIsFreed()
		{
			Scene.Start(typeof(NameService));
			GameObject boss = new GameObject("Boss");
			boss.transform.position = new Vector3(10, 0, 0);
			AttackSlotManager slots = boss.AddComponent<AttackSlotManager>();
			slots.slotCount = 2;
			slots.distance = 2;
			// The third wolf keeps the default position and reserves only after both slots are
			// taken.
			GameObject[] wolves = { new GameObject("Wolf"), new GameObject("Wolf"), new GameObject("Wolf") };
			wolves[0].transform.position = new Vector3(10, 0, 5);
			wolves[1].transform.position = new Vector3(10, 0, -5);

			Reserve(wolves[0]);
			Reserve(wolves[1]);
			Reserve(wolves[2]);
			// The nearest free slot: the one in front (+z) for the first wolf, behind for the second.
			Assert.Equal(new Vector3(10, 0, 2), slots.GetSlotPosition(wolves[0]));
			Assert.Equal(new Vector3(10, 0, -2), slots.GetSlotPosition(wolves[1]));
			Assert.False(slots.HasAvailableSlot());
			// Reserve returns -1 when no slot is free; once the first wolf's slot is released the
			// third wolf gets index 0.
			Assert.Equal(-1, slots.Reserve(wolves[2]));

			// A watcher goes to "Seen" when the boss has a free slot.
			StateMachine watcher = QuestTests.Watcher<HasAvailableAttackSlotTrigger>(t => t.target = new CATarget(CATargetType.Named, "Boss"));
			// A few frames let the watcher start while both slots are still held.
			StandIn.RunFrames(3);

			HasAvailableAttackSlotCondition hasSlot = Action<HasAvailableAttackSlotCondition>(wolves[2]);
			hasSlot.target = new CATarget(CATargetType.Named, "Boss");
			// Check yields a Deferred whose result is the bool answer; it is false while both
			// slots are held.
			Assert.False((bool)hasSlot.Check(new CATContext(wolves[2]), new List<GameObject>()).result);
			Assert.Equal("Waiting", watcher.CurrentStateName);

			ReleaseAttackSlotAction release = Action<ReleaseAttackSlotAction>(wolves[0]);
			release.attacker = new CATarget(CATargetType.Owner);
			release.target = new CATarget(CATargetType.Named, "Boss");
			release.Run(new CATContext(wolves[0]));
			// After the release, the next frames give the trigger the chance to notice the free
			// slot.
			StandIn.RunFrames(3);
			Assert.True((bool)hasSlot.Check(new CATContext(wolves[2]), new List<GameObject>()).result);
			Assert.Equal("Seen", watcher.CurrentStateName);
			Assert.Equal(0, slots.Reserve(wolves[2]));
		}

		[Fact]
		public void AttackersMoveOrNavigateToTheirOwnSlots()
		{
			CombatTests.Start();
			AttackSlotManager slots = new GameObject("Boss").AddComponent<AttackSlotManager>();
			slots.transform.position = new Vector3(10, 0, 0);
			slots.distance = 2;
			GameObject leaper = new GameObject("Leaper"), walker = new GameObject("Walker");
			leaper.transform.position = new Vector3(10, 0, 6);
			walker.transform.position = new Vector3(10, 0, -6);
			// Only the walker has a pathing manager, at speed 2, which the navigation action
			// drives.
			walker.AddComponent<EldeVia.AI.StraightLinePathingManager>().speed = 2;
			StandIn.RunFrames(2);
			Reserve(leaper);
			Reserve(walker);

			MoveToAttackSlotAction leap = Action<MoveToAttackSlotAction>(leaper);
			leap.target = new CATarget(CATargetType.Owner);
			leap.attackTarget = new CATarget(CATargetType.Named, "Boss");
			leap.Run(new CATContext(leaper));
			// The leaper is placed on its slot within the single Run call.
			Assert.Equal(new Vector3(10, 0, 2), leaper.transform.position);

			SetNavigationDestinationToAttackSlotAction walk = Action<SetNavigationDestinationToAttackSlotAction>(walker);
			walk.target = new CATarget(CATargetType.Owner);
			walk.attackTarget = new CATarget(CATargetType.Named, "Boss");
			walk.Run(new CATContext(walker));
			// From z = -6 at speed 2 the 4 units to the slot take about 2 s, so after 1 s the
			// walker is partway; five more seconds bring it within 0.2 of (10,0,-2).
			StandIn.RunSeconds(1f);
			Assert.True(walker.transform.position.z > -6f && walker.transform.position.z < -2f);
			StandIn.RunSeconds(5f);
			Assert.True((walker.transform.position - new Vector3(10, 0, -2)).magnitude < 0.2f);
		}

		[Fact]
		public void AContinuousSnapKeepsEachAttackerOnItsOwnSlotAsTheTargetMoves()
		{
			CombatTests.Start();
			AttackSlotManager slots = new GameObject("Boss").AddComponent<AttackSlotManager>();
			slots.distance = 2;
			GameObject[] wolves = { new GameObject("Wolf", typeof(EldeVia.AI.StraightLinePathingManager)), new GameObject("Wolf", typeof(EldeVia.AI.StraightLinePathingManager)) };
			wolves[0].transform.position = new Vector3(0, 0, 6);
			wolves[1].transform.position = new Vector3(0, 0, -6);
			StandIn.RunFrames(2);
			Reserve(wolves[0]);
			Reserve(wolves[1]);

			// Run on the boss, the action targets the objects named Wolf and uses the owner's
			// slots, so both wolves are moved.
			MoveToAttackSlotAction pack = Action<MoveToAttackSlotAction>(slots.gameObject);
			pack.target = new CATarget(CATargetType.Named, "Wolf");
			pack.attackTarget = new CATarget(CATargetType.Owner);
			// Continuous keeps the action running and re-places the wolves after the boss moves,
			// so they end at (5,0,2) and (5,0,-2).
			pack.movementType = MovementType.Continuous;
			pack.Run(new CATContext(slots.gameObject));
			slots.transform.position = new Vector3(5, 0, 0);
			StandIn.Step();
			Assert.True(pack.IsRunning);
			Assert.Equal(new Vector3(5, 0, 2), wolves[0].transform.position);
			Assert.Equal(new Vector3(5, 0, -2), wolves[1].transform.position);
		}

		[Fact]
		public void MovingToTheSlotsOfATargetThatIsGoneLeavesTheAttackerWhereItIs()
		{
			CombatTests.Start();
			GameObject walker = new GameObject("Walker", typeof(EldeVia.AI.StraightLinePathingManager));
			walker.transform.position = new Vector3(0, 0, -6);
			StandIn.RunFrames(2);

			// No object named Boss exists, so neither action has a slot to go to; both end within
			// a second and the walker stays at (0,0,-6).
			SetNavigationDestinationToAttackSlotAction walk = Action<SetNavigationDestinationToAttackSlotAction>(walker);
			walk.target = new CATarget(CATargetType.Owner);
			walk.attackTarget = new CATarget(CATargetType.Named, "Boss");
			walk.Run(new CATContext(walker));
			MoveToAttackSlotAction leap = Action<MoveToAttackSlotAction>(walker);
			leap.target = new CATarget(CATargetType.Owner);
			leap.attackTarget = new CATarget(CATargetType.Named, "Boss");
			leap.Run(new CATContext(walker));
			StandIn.RunSeconds(1f);
			Assert.False(walk.IsRunning || leap.IsRunning);
			Assert.Equal(new Vector3(0, 0, -6), walker.transform.position);
		}
	}
}
