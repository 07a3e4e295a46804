/*
 * Checks that each CATargetType resolves to the objects a designer means. A caster State runs one
 * ChangeStateAction per target, and the test then reads which machines moved into the matching
 * state. Every machine built by Machine has one State per entry of Marks and starts in Idle, so a
 * machine still in Idle was not reached. The targets cover the owner, relative and wildcard paths,
 * names, tags, global and local value references, the player, a ValueHolder reference and a typed
 * component member. Setup steps once so all machines are in Idle before the caster starts, then
 * runs five frames for the sends.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class TargetTests
	{
		/// <summary>
		/// Idle is where every machine starts; each other mark names the state that one kind of
		/// target sends its hits to, and every machine has all of them so any send can land.
		/// </summary>
		static readonly string[] Marks = { "Idle", "ByOwner", "ByParent", "ByName", "ByTag", "ByGlobal", "ByLocal", "ByStar", "ByPath", "ByPlayer", "ByHolder", "ByMember" };

		/// <summary>A StateMachine in "Idle" with one State per mark, as a designer lays it out.</summary>
		static StateMachine Machine(string name, Transform parent = null, string tag = "Untagged")
		{
			GameObject go = new GameObject(name);
			if (parent != null)
				go.transform.SetParent(parent, false);
			// The tag is set here because the Tagged and Player targets find their objects by tag.
			go.tag = tag;
			// The States are children before the StateMachine is added, so the machine can enter
			// Idle on its first start.
			foreach (string mark in Marks)
				Scene.Child<State>(go, mark);
			StateMachine machine = go.AddComponent<StateMachine>();
			machine.InitialState.value = "Idle";
			return machine;
		}

		static CATarget Target(CATargetType type, string named = null, string path = null, string referenceName = null)
		{
			CATarget target = new CATarget(type, named);
			target.path = path;
			target.referenceName = referenceName;
			return target;
		}

		/// <summary>A ChangeStateAction in the state that sends its targets to the state named mark.</summary>
		static void Send(GameObject state, CATarget target, string mark)
		{
			// The action's whole target is replaced, and its child object is named after the mark
			// so sends can be told apart.
			ChangeStateAction send = Scene.Child<ChangeStateAction>(state, "Send " + mark);
			send.target = target;
			send.stateName.value = mark;
		}

		[Fact]
		public void EachKindOfTargetReachesTheObjectsADesignerMeant()
		{
			// Started with NameService, as both tests here that use Named targets are.
			Scene.Start(typeof(NameService));
			StateMachine camp = Machine("Camp");
			GameObject tents = new GameObject("Tents");
			tents.transform.SetParent(camp.transform, false);
			StateMachine tentA = Machine("TentA", tents.transform), tentB = Machine("TentB", tents.transform);
			// Two objects share the name Guard, so a Named target must reach both of them.
			StateMachine guard1 = Machine("Guard"), guard2 = Machine("Guard");
			StateMachine orc = Machine("Orc", null, "Enemy"), goblin = Machine("Goblin", null, "Enemy");
			StateMachine boss = Machine("Boss"), crate = Machine("Crate");
			// Squad has no StateMachine itself; the "*" path from it must reach both children,
			// whatever their names.
			GameObject squad = new GameObject("Squad");
			StateMachine soldier1 = Machine("Soldier", squad.transform), soldier2 = Machine("Recruit", squad.transform);
			// The Global target looks up this key and resolves to the boss it holds.
			ValueHolder.Globals["TargetTests.Boss"] = new GameObjectValue(boss.gameObject);
			StandIn.Step();

			// The caster, inside the camp, sends each kind of target to its own state.
			GameObject caster = new GameObject("Caster");
			// The caster sits inside Camp, so the path ".." from its owner reaches Camp.
			caster.transform.SetParent(camp.transform, false);
			GameObject cast = Scene.Child<State>(caster, "Cast").gameObject;
			foreach (string mark in Marks)
				Scene.Child<State>(caster, mark);
			// Writes a list holding the crate into the caster's local value "picked"; it is added
			// ahead of the sends that read that local.
			SetGameObjectListValueAction pick = Scene.Child<SetGameObjectListValueAction>(cast, "Pick the crate");
			pick.value = new GameObjectListValue(CATargetType.Local) { referenceName = "picked" };
			pick.newValue = new GameObjectListValue(new List<GameObject> { crate.gameObject });
			// Owner with no path is the caster itself.
			Send(cast, Target(CATargetType.Owner), "ByOwner");
			Send(cast, Target(CATargetType.Owner, null, ".."), "ByParent");
			Send(cast, Target(CATargetType.Named, "Guard"), "ByName");
			Send(cast, Target(CATargetType.Tagged, "Enemy"), "ByTag");
			Send(cast, Target(CATargetType.Global, null, null, "TargetTests.Boss"), "ByGlobal");
			Send(cast, Target(CATargetType.Local, null, null, "picked"), "ByLocal");
			Send(cast, Target(CATargetType.Named, "Squad", "*"), "ByStar");
			Send(cast, Target(CATargetType.Named, "Camp", "Tents/*"), "ByPath");
			// The StateMachine is added only after the Cast state and all its actions exist, with
			// Cast as the state to enter first.
			StateMachine casterMachine = caster.AddComponent<StateMachine>();
			casterMachine.InitialState.value = "Cast";

			StandIn.RunFrames(5);

			// Only the Owner send lands on the caster, so it ends in ByOwner.
			Assert.Equal("ByOwner", casterMachine.CurrentStateName);
			Assert.Equal("ByParent", camp.CurrentStateName);
			Assert.Equal(new[] { "ByName", "ByName" }, new[] { guard1.CurrentStateName, guard2.CurrentStateName });
			Assert.Equal(new[] { "ByTag", "ByTag" }, new[] { orc.CurrentStateName, goblin.CurrentStateName });
			Assert.Equal("ByGlobal", boss.CurrentStateName);
			Assert.Equal("ByLocal", crate.CurrentStateName);
			Assert.Equal(new[] { "ByStar", "ByStar" }, new[] { soldier1.CurrentStateName, soldier2.CurrentStateName });
			Assert.Equal(new[] { "ByPath", "ByPath" }, new[] { tentA.CurrentStateName, tentB.CurrentStateName });
		}
	
		/// <summary>A StateMachine running, from its first frame, one ChangeStateAction per target given.</summary>
		static StateMachine Caster(params KeyValuePair<CATarget, string>[] sends)
		{
			// Unlike the caster in the first test, this one has no parent and no marked states of
			// its own.
			GameObject caster = new GameObject("Caster");
			GameObject cast = Scene.Child<State>(caster, "Cast").gameObject;
			foreach (KeyValuePair<CATarget, string> send in sends)
				Send(cast, send.Key, send.Value);
			StateMachine machine = caster.AddComponent<StateMachine>();
			machine.InitialState.value = "Cast";
			return machine;
		}

		/// <summary>
		/// Pairs a target with the mark it sends to, for Caster's params list.
		/// </summary>
		static KeyValuePair<CATarget, string> To(CATarget target, string mark)
		{
			return new KeyValuePair<CATarget, string>(target, mark);
		}

		[Fact]
		public void PlayerPathsAndReferencesPickTheirObjectsAndDropTheRest()
		{
			Scene.Start(typeof(NameService));
			// Tagged Player, so the Player target resolves to the hero.
			StateMachine hero = Machine("Hero", null, "Player");
			StateMachine guard1 = Machine("Guard"), guard2 = Machine("Guard");
			// Guard1 holds two Helmets and a Sword, while guard2 has no children: the path
			// "Helmet" must hit both helmets, leave the sword alone and yield nothing from guard2.
			StateMachine helmet1 = Machine("Helmet", guard1.transform), helmet2 = Machine("Helmet", guard1.transform);
			StateMachine sword = Machine("Sword", guard1.transform);
			// The rider keeps its mount in its ValueHolder; the knight's steed is a component's member.
			StateMachine horse = Machine("Horse"), steed = Machine("Steed");
			StateMachine rider = Machine("Rider");
			// A GameObjectValueComponent named "mount" holding the horse, read through the rider's
			// ValueHolder: the reference resolves to the horse, not to the rider.
			Scene.Child<GameObjectValueComponent>(rider.gameObject, "mount").value = horse.gameObject;
			rider.gameObject.AddComponent<ValueHolder>();
			StateMachine knight = Machine("Knight");
			// Here the value component is on the knight itself; the reference
			// "<GameObjectValueComponent>.value" reads that component's value field.
			knight.gameObject.AddComponent<GameObjectValueComponent>().value = steed.gameObject;
			StandIn.Step();

			Caster(To(Target(CATargetType.Player), "ByPlayer"),
				To(Target(CATargetType.Named, "Guard", "Helmet"), "ByPath"),
				To(Target(CATargetType.Named, "Rider", null, "mount"), "ByHolder"),
				To(Target(CATargetType.Named, "Knight", null, "<GameObjectValueComponent>.value"), "ByMember"));
			StandIn.RunFrames(5);

			Assert.Equal("ByPlayer", hero.CurrentStateName);
			// Every helmet of the guard that has them; the guard without one is dropped.
			Assert.Equal(new[] { "ByPath", "ByPath", "Idle", "Idle", "Idle" },
				new[] { helmet1.CurrentStateName, helmet2.CurrentStateName, sword.CurrentStateName, guard1.CurrentStateName, guard2.CurrentStateName });
			// Rider and knight staying in Idle shows the send went to the object they refer to,
			// not to them.
			Assert.Equal(new[] { "ByHolder", "Idle" }, new[] { horse.CurrentStateName, rider.CurrentStateName });
			Assert.Equal(new[] { "ByMember", "Idle" }, new[] { steed.CurrentStateName, knight.CurrentStateName });

			// Read again, a typed member still comes from that type only.
			knight.gameObject.AddComponent<GameObjectListValueComponent>().value = new List<GameObject> { horse.gameObject };
			CATarget byMember = Target(CATargetType.Named, "Knight", null, "<GameObjectValueComponent>.value");
			byMember.GetTargets(new CATContext(knight.gameObject));
			// The first result above is discarded; this assertion checks that a repeated read
			// returns only the steed.
			Assert.Equal(new[] { steed.gameObject }, byMember.GetTargets(new CATContext(knight.gameObject)));
		}
	}
}
