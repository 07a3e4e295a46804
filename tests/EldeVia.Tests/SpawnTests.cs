/*
 * Tests for spawning actions and for actions that work on lists of targets, each run inside a
 * state machine over a few frames. The first test spawns one goblin per tagged point and a row of
 * posts, stores them in list values, then changes state so that revertOnStop destroys them all. It
 * also runs a spawn once with no prefab and again with one. The other tests fill a list without
 * duplicates, take index ranges from it, draw from it at random, remove what was taken and read a
 * child by name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class SpawnTests
	{
		/// <summary>
		/// A tagged GameObject at a world position, picked up by a Tagged target.
		/// </summary>
		static GameObject Point(string tag, Vector3 position)
		{
			GameObject point = new GameObject("Point");
			point.tag = tag;
			point.transform.position = position;
			return point;
		}

		/// <summary>A goblin prefab that idles unless it is spawned into another state.</summary>
		static GameObject GoblinPrefab()
		{
			GameObject goblin = StandIn.NewPrefab("Goblin");
			Scene.Child<State>(goblin, "Idle");
			Scene.Child<State>(goblin, "Patrol");
			goblin.AddComponent<StateMachine>().InitialState.value = "Idle";
			return goblin;
		}

		[Fact]
		public void SpawnActionsInstantiateAtEachTargetAndDestroyTheirInstancesOnRevert()
		{
			Scene.Start();
			Point("SpawnPoint", new Vector3(1, 0, 0));
			Point("SpawnPoint", new Vector3(5, 0, 0));
			StateMachine camp = ValueTests.Machine("Camp", "Spawn");
			// The camp sits at z = 10, which the fence posts take on; the goblins keep the z of
			// their points.
			camp.transform.position = new Vector3(0, 0, 10);
			Scene.Child<GameObjectListValueComponent>(camp.gameObject, "spawned");
			camp.gameObject.AddComponent<ValueHolder>();
			GameObject spawnState = Scene.Child<State>(camp.gameObject, "Spawn").gameObject;
			Scene.Child<State>(camp.gameObject, "Clear");
			// SetTargetsAction collects the two SpawnPoint objects, and its child SpawnAction,
			// aimed at Targeted, runs once for each: two goblins.
			SetTargetsAction points = Scene.Child<SetTargetsAction>(spawnState, "At the points");
			points.newTargets = new CATarget(CATargetType.Tagged, "SpawnPoint");
			SpawnAction spawn = Scene.Child<SpawnAction>(points.gameObject, "Spawn goblins");
			spawn.target.type = CATargetType.Targeted;
			// Owner parents each goblin under the camp, while it is still placed at its point's
			// world position.
			spawn.parent = new CATarget(CATargetType.Owner);
			spawn.prefab.value = GoblinPrefab();
			spawn.newName.value = "Sentry";
			spawn.startState.value = "Patrol";
			spawn.revertOnStop = true;
			spawn.storeIn = ValueActionTests.OwnerReference("spawned");
			SpawnRowAction row = Scene.Child<SpawnRowAction>(spawnState, "Fence");
			row.parent = new CATarget(CATargetType.Owner);
			row.prefab.value = StandIn.NewPrefab("Post");
			// Three posts spaced 2 apart along X from the camp at x = 0 give x = 0, 2, 4 at z =
			// 10.
			row.count.value = 3;
			row.spacing.value = 2f;
			row.axis = Axis.X;
			row.revertOnStop = true;
			// The posts go to a named list "fence", while the goblins go to the component
			// "spawned" through an owner reference.
			row.storeIn = ValueTests.Named<GameObjectListValue>(CATargetType.Owner, "fence");

			StandIn.RunFrames(2);

			List<GameObject> sentries = (List<GameObject>)ValueActionTests.Held(camp, "spawned");
			Assert.Equal(2, sentries.Count);
			Assert.All(sentries, s => Assert.Same(camp.transform, s.transform.parent));
			Assert.All(sentries, s => Assert.Equal("Sentry", s.name));
			Assert.All(sentries, s => Assert.Equal("Patrol", s.GetComponent<StateMachine>().CurrentStateName));
			// The second goblin stands on the second point, at (5,0,0), not at the camp's z = 10.
			Assert.Equal(new Vector3(5, 0, 0), sentries[1].transform.position);
			List<GameObject> fence = (List<GameObject>)ValueActionTests.Held(camp, "fence");
			Assert.Equal(new[] { 0f, 2f, 4f }, fence.ConvertAll(p => p.transform.position.x));
			Assert.All(fence, p => Assert.Equal(10f, p.transform.position.z));

			// Leaving Spawn stops its actions, and with revertOnStop set both actions destroy what
			// they spawned, so each object then compares equal to null.
			camp.ChangeState("Clear", new CATContext(camp.gameObject));
			StandIn.Step();

			Assert.All(sentries, s => Assert.True(s == null));
			Assert.All(fence, p => Assert.True(p == null));

			// Run once with no prefab, it spawns when run again with one.
			SpawnAction late = Scene.Child<SpawnAction>(camp.gameObject, "Late");
			late.target.type = CATargetType.Owner;
			late.newName.value = "Latecomer";
			late.Run(new CATContext(camp.gameObject));
			late.prefab.value = GoblinPrefab();
			late.Run(new CATContext(camp.gameObject));
			Assert.NotNull(GameObject.Find("Latecomer"));
		}

		[Fact]
		public void TargetListActionsGatherPickAndRunTheirActionsOnTheChosenTargets()
		{
			Scene.Start();
			StateMachine[] soldiers = new StateMachine[3];
			for (int i = 0; i < soldiers.Length; i++)
			{
				soldiers[i] = ValueTests.Machine("Soldier" + i, "Idle");
				soldiers[i].tag = "Soldier";
				Scene.Child<State>(soldiers[i].gameObject, "Idle");
				Scene.Child<State>(soldiers[i].gameObject, "March");
			}
			StateMachine captain = ValueTests.Machine("Captain", "Command");
			Scene.Child<GameObjectListValueComponent>(captain.gameObject, "squad");
			Scene.Child<GameObjectValueComponent>(captain.gameObject, "banner");
			GameObject banner = new GameObject("Banner");
			banner.transform.SetParent(captain.transform, false);
			captain.gameObject.AddComponent<ValueHolder>();
			GameObject command = Scene.Child<State>(captain.gameObject, "Command").gameObject;
			// Two gather actions run over the same three soldiers; with duplicates disallowed the
			// squad holds 3, not 6.
			for (int i = 0; i < 2; i++)
			{
				AddTargetToListAction gather = Scene.Child<AddTargetToListAction>(command, "Gather");
				gather.target = new CATarget(CATargetType.Tagged, "Soldier");
				gather.list = ValueTests.Named<GameObjectListValue>(CATargetType.Owner, "squad");
				gather.allowDuplicates = false;
			}
			GetTargetsFromListAction pick = Scene.Child<GetTargetsFromListAction>(command, "Last two");
			pick.list = ValueTests.Named<GameObjectListValue>(CATargetType.Owner, "squad");
			// Start 1 and end 3 over three soldiers select indices 1 and 2, so soldier 0 stays
			// Idle.
			pick.start.value = 1;
			pick.end.value = 3;
			ChangeStateAction march = Scene.Child<ChangeStateAction>(pick.gameObject, "March");
			march.target = new CATarget(CATargetType.Targeted);
			march.stateName.value = "March";
			GetChildByNameAction find = Scene.Child<GetChildByNameAction>(command, "Find banner");
			find.target = new CATarget(CATargetType.Owner);
			find.childName.value = "Banner";
			find.storeIn = ValueActionTests.OwnerReference("banner");

			StandIn.RunFrames(2);

			Assert.Equal(new List<GameObject> { soldiers[0].gameObject, soldiers[1].gameObject, soldiers[2].gameObject }, ValueActionTests.Held(captain, "squad"));
			Assert.Equal(new[] { "Idle", "March", "March" }, System.Array.ConvertAll(soldiers, s => s.CurrentStateName));
			Assert.Same(banner, ValueActionTests.Held(captain, "banner"));

			// Two of the three drawn at random and taken off the squad: one is left.
			GetTargetsFromListAction draft = Scene.Child<GetTargetsFromListAction>(Scene.Child<State>(captain.gameObject, "Draft").gameObject, "Two at random");
			draft.list = ValueTests.Named<GameObjectListValue>(CATargetType.Owner, "squad");
			draft.end.value = 3;
			// Remove is set, so the two goblins drawn are taken off the squad.
			draft.random.value = draft.remove.value = true;
			draft.count.value = 2;
			// The seed fixes Unity's random draws so the test repeats the same way; the assertion
			// needs no frames after ChangeState.
			Random.InitState(3);
			captain.ChangeState("Draft", new CATContext(captain.gameObject));
			Assert.Single((List<GameObject>)ValueActionTests.Held(captain, "squad"));
			// Three asked of the one left, from the range and then from all of the empty list: the draws stop.
			draft.count.value = 3;
			draft.Run(new CATContext(captain.gameObject));
			draft.all.value = true;
			draft.Run(new CATContext(captain.gameObject));
			Assert.Empty((List<GameObject>)ValueActionTests.Held(captain, "squad"));
		}

		[Fact]
		public void GetTargetsFromListRemovesTheRangeItTookFromTheList()
		{
			Scene.Start();
			List<GameObject> squad = new List<GameObject>();
			for (int i = 0; i < 3; i++)
			{
				StateMachine soldier = ValueTests.Machine("Soldier" + i, "Idle");
				Scene.Child<State>(soldier.gameObject, "Idle");
				Scene.Child<State>(soldier.gameObject, "March");
				squad.Add(soldier.gameObject);
			}
			StateMachine captain = ValueTests.Machine("Captain", "Command");
			// All but the last: a negative end counts from the end of the list.
			GetTargetsFromListAction pick = Scene.Child<GetTargetsFromListAction>(Scene.Child<State>(captain.gameObject, "Command").gameObject, "All but the last");
			// The list is set as a plain value, not a reference, and its contents are read back
			// after the action runs.
			pick.list.value = new List<GameObject>(squad);
			// An end of -1 counts from the end: with three soldiers the range is indices 0 to 1,
			// so two march and squad[2] stays in the list.
			pick.end.value = -1;
			pick.remove.value = true;
			ChangeStateAction march = Scene.Child<ChangeStateAction>(pick.gameObject, "March");
			march.target = new CATarget(CATargetType.Targeted);
			march.stateName.value = "March";

			StandIn.RunFrames(2);

			Assert.Equal(new[] { "March", "March", "Idle" }, squad.ConvertAll(s => s.GetComponent<StateMachine>().CurrentStateName));
			Assert.Equal(new List<GameObject> { squad[2] }, pick.list.value);
		}
	}
}
