/*
 * Checks that StateMachine components wait for the Conductor before entering their initial state,
 * then move between their child State objects through actions, triggers and direct ChangeState
 * calls. Each test builds its scene in code, drives frames through StandIn and watches side
 * effects through Debug.logged or event subscriptions. Those hooks are removed in finally blocks,
 * so a failed assertion cannot leave a handler behind. The first test chains two machines: the
 * door's delayed ChangeStateAction opens it, and the lamp's ChangeStateTrigger reacts to that. The
 * second covers changes asked for during a change, unknown state names and leaving a state when
 * the machine is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using Xunit;

namespace EldeVia.Tests
{
	public class StateMachineTests
	{
		/// <summary>
		/// Creates a named child of parent holding T; later transform.Find lookups by these names
		/// rely on the name given here.
		/// </summary>
		static T Add<T>(GameObject parent, string name) where T : Component
		{
			return Scene.Child<T>(parent, name);
		}

		/// <summary>
		/// The State children are added after this returns, so the machine only learns which State
		/// to enter once it starts, not when the component is added.
		/// </summary>
		static StateMachine Machine(string name, string initialState)
		{
			StateMachine machine = new GameObject(name).AddComponent<StateMachine>();
			machine.InitialState.value = initialState;
			return machine;
		}

		/// <summary>
		/// Runs the condition in a context owned by its own GameObject with an empty list, and
		/// unboxes the result as a bool.
		/// </summary>
		static bool Check(CATCondition condition)
		{
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		[Fact]
		public void MachineWaitsForTheConductorThenChangesStateByActionAndByTrigger()
		{
			Conductor conductor = Scene.NewConductor();
			// With the conductor inactive, no machine may start: three frames later the door must
			// still have no current state.
			conductor.gameObject.SetActive(false);
			List<string> logs = new List<string>();
			System.Action<string, string, LogType> onLog = (msg, trace, type) => logs.Add(msg);

			// The door: Closed slows time while it lasts, announces itself, and opens after a second.
			StateMachine door = Machine("Door", "Closed");
			State closed = Add<State>(door.gameObject, "Closed");
			// Half speed while Closed lasts; revertOnStop restores the scale on leaving, so
			// timeScale is back to 1 once the door is Open.
			Add<SetTimeScaleAction>(closed.gameObject, "Slow").value.value = 0.5f;
			closed.GetComponentInChildren<SetTimeScaleAction>().revertOnStop = true;
			Add<FireEventAction>(closed.gameObject, "Announce").eventName.value = "DoorClosedSM";
			closed.GetComponentInChildren<FireEventAction>().target.type = CATargetType.None;
			Add<LogAction>(closed.gameObject, "Stop log").message.value = "door leaves Closed";
			// At a time scale of 0.5, one second of game time takes two real seconds, which is why
			// the run below lasts 2.1 seconds.
			DelayedAction later = Add<DelayedAction>(closed.gameObject, "Open later");
			Add<ChangeStateAction>(later.gameObject, "Open").stateName.value = "Open";
			Add<State>(door.gameObject, "Open");

			// The lamp turns on when the door is open.
			StateMachine lamp = Machine("Lamp", "Off");
			State off = Add<State>(lamp.gameObject, "Off");
			// The Off state watches the object named Door and, when that machine enters Open, runs
			// the sibling ChangeStateAction that turns the lamp On.
			TriggeredAction watch = Add<TriggeredAction>(off.gameObject, "Watch");
			ChangeStateTrigger doorOpen = Add<ChangeStateTrigger>(watch.gameObject, "Door opens");
			doorOpen.target.type = CATargetType.Named;
			doorOpen.target.named = "Door";
			doorOpen.stateName.value = "Open";
			Add<ChangeStateAction>(watch.gameObject, "Turn on").stateName.value = "On";
			Add<State>(lamp.gameObject, "On");

			GameObject probe = new GameObject("Probe");
			// CurrentStateCondition asks whether the door is in Open now, while HasStateCondition
			// only asks whether a State called Open exists, so while the door is Closed they
			// answer false and true.
			CurrentStateCondition isOpen = Add<CurrentStateCondition>(probe, "Door is open");
			isOpen.target.type = CATargetType.Named;
			isOpen.target.named = "Door";
			isOpen.stateName.value = "Open";
			HasStateCondition hasOpen = Add<HasStateCondition>(probe, "Door has Open");
			hasOpen.target.type = CATargetType.Named;
			hasOpen.target.named = "Door";
			hasOpen.stateName.value = "Open";
			HasStateCondition hasBroken = Add<HasStateCondition>(probe, "Door has Broken");
			hasBroken.target.type = CATargetType.Named;
			hasBroken.target.named = "Door";
			hasBroken.stateName.value = "Broken";

			List<bool> announcedAfterStart = new List<bool>();
			// Records Conductor.Started each time the event fires, so the list proves that
			// entering Closed happened only after the conductor had started.
			CATEventManager.SubscribeGlobal("DoorClosedSM", e => announcedAfterStart.Add(Conductor.GetConductor().Started));
			Debug.logged += onLog;
			try
			{
				StandIn.RunFrames(3);
				Assert.Null(door.CurrentState);
				Assert.Empty(announcedAfterStart);

				conductor.gameObject.SetActive(true);
				// A single step after activation is enough for both machines to be in their
				// initial states.
				StandIn.Step();
				Assert.Equal("Closed", door.CurrentStateName);
				Assert.Equal("Off", lamp.CurrentStateName);
				Assert.Equal(new[] { true }, announcedAfterStart);
				Assert.Equal(0.5f, Time.timeScale);
				Assert.False(Check(isOpen));
				Assert.True(Check(hasOpen));
				Assert.False(Check(hasBroken));

				// One second of game time at half speed.
				StandIn.RunSeconds(2.1f);
			}
			finally
			{
				Debug.logged -= onLog;
			}

			Assert.Equal("Open", door.CurrentStateName);
			Assert.Equal(1f, Time.timeScale);
			// The expected log line carries a trailing space after the message set on the
			// LogAction.
			Assert.Contains("door leaves Closed ", logs);
			Assert.True(Check(isOpen));
			Assert.Equal("On", lamp.CurrentStateName);
		}
	
		[Fact]
		public void ChangesAskedForDuringAChangeAreQueuedAndAnUnknownStateIsRefused()
		{
			// No conductor juggling here: Scene.Start is followed by one step before the machine
			// is checked.
			Scene.Start();
			StateMachine machine = Machine("Walker", "Idle");
			Add<State>(machine.gameObject, "Idle");
			Add<State>(machine.gameObject, "Walk");
			Add<State>(machine.gameObject, "Run");
			StandIn.Step();
			Assert.Equal("Idle", machine.CurrentStateName);
			List<string> changes = new List<string>();
			// The event data is the State just entered, so changes lists state names in the order
			// they were entered.
			machine.Subscribe("changedState", e => changes.Add(((State)e.data).name));
			List<string> logs = new List<string>();
			System.Action<string, string, LogType> onLog = (msg, trace, type) => logs.Add(type + ": " + msg);
			Debug.logged += onLog;
			try
			{
				// Entering a state gives a deferred that resolves when the state is left.
				Deferred walking = machine.ChangeState("Walk", new CATContext(machine.gameObject));
				// Walk takes effect at once, while this second request made during the change
				// waits for the next step; neither deferred is resolved yet.
				Deferred runQueued = machine.ChangeState("Run", new CATContext(machine.gameObject));
				Assert.Equal("Walk", machine.CurrentStateName);
				Assert.False(walking.called);
				Assert.False(runQueued.called);
				// An unknown state name gives null and one warning; the current state stays Walk.
				Assert.Null(machine.ChangeState("Fly", new CATContext(machine.gameObject)));

				// After one step Run is current, so the Walk deferred has resolved, while the
				// deferred for Run stays open because Run has not been left.
				StandIn.Step();
				Assert.Equal("Run", machine.CurrentStateName);
				Assert.True(walking.called);
				Assert.False(runQueued.called);
				Assert.Equal(new[] { "Walk", "Run" }, changes);
				Assert.Equal(new[] { "Warning: Couldn't find state Fly" }, logs);

				// Disabling the machine leaves its state once.
				LogAction exit = Add<LogAction>(machine.transform.Find("Run").gameObject, "Exit");
				exit.message.value = "leaves Run";
				// With actionTypes set to Stop only, this LogAction runs when Run is left, not
				// when it is entered.
				exit.actionTypes = CATActionType.Stop;
				machine.gameObject.SetActive(false);
				// Exactly one exit line: disabling the machine leaves Run a single time.
				Assert.Single(logs.FindAll(line => line.Contains("leaves Run")));
			}
			finally
			{
				Debug.logged -= onLog;
			}
		}
	}
}
