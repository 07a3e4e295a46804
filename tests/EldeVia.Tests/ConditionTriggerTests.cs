/*
 * Builds small scenes of StateMachines whose states hold ConditionalActions, TriggeredActions and
 * a custom trigger, advances them with StandIn, and asserts the state each machine ends in.
 * Machine and Send are the shared builders, and JumpTests reuses Machine. Judge turns a
 * ConditionList verdict into a state name: each true flag creates an object named "Key" plus its
 * index, and each HasTargetsCondition looks for one of those names. Scenarios call
 * Scene.Start(typeof(NameService)) before creating their objects.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class ConditionTriggerTests
	{
		/// <summary>A StateMachine that starts in the first of its states.</summary>
		internal static StateMachine Machine(string name, params string[] states)
		{
			// The states are created as children before the StateMachine component is added, so
			// they already exist when it is attached.
			GameObject go = new GameObject(name);
			foreach (string state in states)
				Scene.Child<State>(go, state);
			StateMachine machine = go.AddComponent<StateMachine>();
			// The first name becomes the initial state, so at least one state must be given or
			// states[0] throws.
			machine.InitialState.value = states[0];
			return machine;
		}

		internal static ChangeStateAction Send(GameObject parent, string name, CATargetType type, string stateName)
		{
			ChangeStateAction send = Scene.Child<ChangeStateAction>(parent, name);
			// Owner sends the change to the machine holding the action. Targeted, as the tests use
			// it, sends it to whatever the enclosing condition or trigger found.
			send.target = new CATarget(type);
			send.stateName.value = stateName;
			return send;
		}

		/// <summary>
		/// A judge asks, in its first state, whether the keys are there (one HasTargetsCondition
		/// per key under a ConditionList) and goes to "Yes" or, through its else action, to "No".
		/// </summary>
		static string Judge(EvaluationRequirement requirement, bool negate, params bool[] keys)
		{
			// Forwards with no change callback, so the ConditionList is left as built.
			return Judge(requirement, negate, null, keys);
		}

		static string Judge(EvaluationRequirement requirement, bool negate, System.Action<ConditionList> change, params bool[] keys)
		{
			// Key objects are created before the judge. For flags (true, false, true) only Key0
			// and Key2 exist, so "Has key 1" finds nothing.
			Scene.Start(typeof(NameService));
			for (int i = 0; i < keys.Length; i++)
				if (keys[i])
					new GameObject("Key" + i);
			// The machine starts in "Ask"; "Yes" and "No" are the two verdict states.
			StateMachine judge = Machine("Judge", "Ask", "Yes", "No");
			GameObject ask = judge.transform.Find("Ask").gameObject;
			ConditionalAction conditional = Scene.Child<ConditionalAction>(ask, "If the keys are there");
			ConditionList list = Scene.Child<ConditionList>(conditional.gameObject, "Keys");
			list.evaluationRequirement = requirement;
			list.negate.value = negate;
			// One condition is made for every flag, whether or not its key object exists.
			for (int i = 0; i < keys.Length; i++)
			{
				HasTargetsCondition has = Scene.Child<HasTargetsCondition>(list.gameObject, "Has key " + i);
				has.target = new CATarget(CATargetType.Named, "Key" + i);
			}
			// "Yes" runs when the list passes, and "Else say no" is the else branch. Both target
			// the judge itself.
			Send(conditional.gameObject, "Say yes", CATargetType.Owner, "Yes");
			Send(conditional.gameObject, "Else say no", CATargetType.Owner, "No");
			// The callback runs after the tree is complete and before any frame. Edits such as
			// deactivating a child are therefore in place when the conditional first evaluates.
			if (change != null)
				change(list);

			// Returns the state reached after five frames.
			StandIn.RunFrames(5);
			return judge.CurrentStateName;
		}

		[Fact]
		public void AConditionListPassesUnderAllAnyOneAndNoneAsItsChildrenAnswer()
		{
			Assert.Equal("Yes", Judge(EvaluationRequirement.All, false, true, true, true));
			Assert.Equal("No", Judge(EvaluationRequirement.All, false, true, false, true));
			Assert.Equal("Yes", Judge(EvaluationRequirement.Any, false, false, true, false));
			Assert.Equal("No", Judge(EvaluationRequirement.Any, false, false, false, false));
			// One passes only with exactly one match. Here (false, true, false) finds Key1 alone.
			Assert.Equal("Yes", Judge(EvaluationRequirement.One, false, false, true, false));
			// Two keys are found, so One fails and the else branch sends "No".
			Assert.Equal("No", Judge(EvaluationRequirement.One, false, true, true, false));
			Assert.Equal("Yes", Judge(EvaluationRequirement.None, false, false, false, false));
			// None fails as soon as any key exists.
			Assert.Equal("No", Judge(EvaluationRequirement.None, false, true, false, false));
			// negate turns the answer of the list around.
			Assert.Equal("Yes", Judge(EvaluationRequirement.All, true, true, false, true));
			// Any passes on Key1, and negate turns that into "No".
			Assert.Equal("No", Judge(EvaluationRequirement.Any, true, false, true, false));
		}

		/// <summary>
		/// A room watches a switch: when the switch goes down, the room's TriggeredAction jams the
		/// object its trigger found.
		/// </summary>
		static StateMachine Room(bool fireOnce, bool negate)
		{
			StateMachine room = Machine("Room", "Watch");
			TriggeredAction whenDown = Scene.Child<TriggeredAction>(room.transform.Find("Watch").gameObject, "When the switch is down");
			// Watches the object named "Switch" and fires when it enters the "Down" state.
			ChangeStateTrigger trigger = Scene.Child<ChangeStateTrigger>(whenDown.gameObject, "Switch down");
			trigger.target = new CATarget(CATargetType.Named, "Switch");
			trigger.stateName.value = "Down";
			trigger.fireOnce = fireOnce;
			trigger.negate = negate;
			// Targeted sends "Jammed" to the object the trigger found, which is the switch itself.
			Send(whenDown.gameObject, "Jam it", CATargetType.Targeted, "Jammed");
			return room;
		}

		internal static void Press(StateMachine machine, string state, int frames = 3)
		{
			// The context is owned by the machine being changed. Frames then run so that watching
			// triggers can react.
			machine.ChangeState(state, new CATContext(machine.gameObject));
			StandIn.RunFrames(frames);
		}

		[Fact]
		public void AFiredTriggerRunsItsActionsOnTheTargetsItFoundAndOnlyOnceWhenFireOnce()
		{
			Scene.Start(typeof(NameService));
			StateMachine lever = Machine("Switch", "Up", "Down", "Jammed");
			StandIn.Step();
			Room(true, false);
			StandIn.RunFrames(3);
			// Three frames in "Up" leave the trigger unfired.
			Assert.Equal("Up", lever.CurrentStateName);

			Press(lever, "Down");
			// The trigger fired and jammed the switch during the frames Press ran.
			Assert.Equal("Jammed", lever.CurrentStateName);

			Press(lever, "Up");
			Press(lever, "Down");
			// With fireOnce set, the second trip down is not jammed.
			Assert.Equal("Down", lever.CurrentStateName);
		}
	
		[Fact]
		public void SwitchedOffConditionsAreLeftOutAndWhatTheConditionsFoundIsWhatTheActionsTarget()
		{
			// The failing middle key is switched off, so All looks only at the two others.
			Assert.Equal("Yes", Judge(EvaluationRequirement.All, false,
				list => list.transform.GetChild(1).gameObject.SetActive(false), true, false, true));
			// With nothing left to ask, the list passes, even under Any.
			Assert.Equal("Yes", Judge(EvaluationRequirement.Any, false,
				list => { for (int i = 0; i < list.transform.childCount; i++) list.transform.GetChild(i).gameObject.SetActive(false); }, true));

			// A guard looks for chests: the chests its condition found are the ones it opens.
			Scene.Start(typeof(NameService));
			// Both chests share the name "Chest", so the Named target matches two objects and the
			// barrel matches neither.
			StateMachine chest1 = Machine("Chest", "Shut", "Open"), chest2 = Machine("Chest", "Shut", "Open");
			StateMachine barrel = Machine("Barrel", "Shut", "Open");
			StandIn.Step();
			StateMachine guard = Machine("Guard", "Look");
			ConditionalAction conditional = Scene.Child<ConditionalAction>(guard.transform.Find("Look").gameObject, "If there are chests");
			HasTargetsCondition has = Scene.Child<HasTargetsCondition>(conditional.gameObject, "Has chests");
			has.target = new CATarget(CATargetType.Named, "Chest");
			// Only the objects found by "Has chests" receive "Open". That is why the barrel stays
			// "Shut".
			Send(conditional.gameObject, "Open them", CATargetType.Targeted, "Open");
			StandIn.RunFrames(5);
			Assert.Equal(new[] { "Open", "Open", "Shut" }, new[] { chest1.CurrentStateName, chest2.CurrentStateName, barrel.CurrentStateName });
		}

		/// <summary>A trigger that fires, with no targets, each time the global event Ring comes.</summary>
		public class BellTrigger : CATrigger
		{
			/// <summary>
			/// Name of the global event the trigger listens for.
			/// </summary>
			public string ring;
			/// <summary>
			/// Kept so that StopListening can end the subscription that StartListening opened.
			/// </summary>
			EventSubscription subscription;

			public override Deferred StartListening(CATContext context, TriggerCallback callback)
			{
				// The base listening is started first and its Deferred is returned unchanged. Each
				// global event named ring then calls Fire with no targets.
				Deferred listening = base.StartListening(context, callback);
				subscription = CATEventManager.SubscribeGlobal(ring, evt => Fire());
				return listening;
			}

			public override void StopListening()
			{
				// The global subscription is dropped before the base stops listening.
				subscription.Unsubscribe();
				base.StopListening();
			}
		}

		static StateMachine Porter(string ring, bool negate)
		{
			StateMachine porter = Machine("Porter", "Quiet", "Answer", "Ignore");
			// This TriggeredAction sits directly under the porter's object rather than under one
			// of its states.
			TriggeredAction onRing = Scene.Child<TriggeredAction>(porter.gameObject, "On the bell");
			BellTrigger bell = Scene.Child<BellTrigger>(onRing.gameObject, "Bell");
			bell.ring = ring;
			// With negate, the same ring runs the else action and sends "Ignore".
			bell.negate = negate;
			Send(onRing.gameObject, "Answer the door", CATargetType.Owner, "Answer");
			Send(onRing.gameObject, "Else ignore it", CATargetType.Owner, "Ignore");
			return porter;
		}

		[Fact]
		public void ANegatedTriggerRunsTheElseActionsAndADisabledTriggerNoLongerFires()
		{
			Scene.Start(typeof(NameService));
			// Both porters listen to the same event name, so one global fire reaches them both.
			StateMachine porter = Porter("ConditionTriggerTests.Ring", false);
			StateMachine deaf = Porter("ConditionTriggerTests.Ring", true);
			StandIn.RunFrames(3);
			Assert.Equal(new[] { "Quiet", "Quiet" }, new[] { porter.CurrentStateName, deaf.CurrentStateName });

			CATEventManager.FireGlobalEvent(null, "ConditionTriggerTests.Ring", null);
			StandIn.RunFrames(3);
			Assert.Equal(new[] { "Answer", "Ignore" }, new[] { porter.CurrentStateName, deaf.CurrentStateName });

			// The trigger keeps listening, until its object is switched off.
			Press(porter, "Quiet");
			// No fireOnce is set, so the bell still fires after returning to "Quiet".
			CATEventManager.FireGlobalEvent(null, "ConditionTriggerTests.Ring", null);
			StandIn.RunFrames(3);
			Assert.Equal("Answer", porter.CurrentStateName);
			Press(porter, "Quiet");
			// Deactivating the Bell object is expected to stop it firing, so the porter stays
			// "Quiet".
			porter.transform.Find("On the bell/Bell").gameObject.SetActive(false);
			CATEventManager.FireGlobalEvent(null, "ConditionTriggerTests.Ring", null);
			StandIn.RunFrames(3);
			Assert.Equal("Quiet", porter.CurrentStateName);
		}
	}
}
