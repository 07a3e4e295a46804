/*
 * Builds state machines out of CAT components placed as child GameObjects, runs them on StandIn's
 * stepped clock and captures Debug.logged output to check the order in which LogAction messages
 * appear. The tests cover serial and parallel lists, conditionals with else branches, loops, time
 * and frame delays, revert on stop with a pooled object, what stopping a state does to its running
 * actions, single random lists, and the messages Validate reports. Each test subscribes its log
 * handler and removes it in finally, so one test's handler never collects another's output.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.ObjectPooling;
using Xunit;

namespace EldeVia.Tests
{
	public class ActionFlowTests
	{
		/// <summary>
		/// Every piece of a flow is a child GameObject holding one component; the hierarchy decides
		/// which action runs which.
		/// </summary>
		static T Add<T>(Component parent, string name) where T : Component
		{
			return Scene.Child<T>(parent.gameObject, name);
		}

		static LogAction Log(Component parent, string message)
		{
			LogAction log = Add<LogAction>(parent, "Log " + message);
			log.message.value = message;
			return log;
		}

		static ActionList List(Component parent, string name, RunType runType)
		{
			ActionList list = Add<ActionList>(parent, name);
			list.runType = runType;
			return list;
		}

		/// <summary>
		/// The conditional's single condition asks whether the machine's current state is Go;
		/// negate flips the answer, and callers put the branches under the returned action.
		/// </summary>
		static ConditionalAction IfInGo(Component parent, string name, bool negate)
		{
			ConditionalAction conditional = Add<ConditionalAction>(parent, name);
			CurrentStateCondition inGo = Add<CurrentStateCondition>(conditional, "In Go");
			inGo.stateName.value = "Go";
			inGo.negate.value = negate;
			return conditional;
		}

		[Fact]
		public void ActionsRunInSeriesInParallelByConditionLoopedDelayedAndRevertOnStop()
		{
			Conductor conductor = Scene.NewConductor();
			ObjectPoolService pools = Scene.AddService<ObjectPoolService>(conductor);
			// A pool of Coin copies, keeping 1 to 5 of them, which the Borrow action draws from.
			ObjectPool coins = Scene.Child<ObjectPool>(pools.gameObject, "Coins");
			coins.prefab = StandIn.NewPrefab("Coin");
			coins.minimumPoolSize = 1;
			coins.maximumPoolSize = 5;
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));

			StateMachine flow = new GameObject("Flow").AddComponent<StateMachine>();
			flow.InitialState.value = "Go";
			State go = Add<State>(flow, "Go");
			Add<State>(flow, "Rest");
			AcquireObjectFromPoolAction borrow = Add<AcquireObjectFromPoolAction>(go, "Borrow");
			borrow.poolName.value = "Coins";
			// With revertOnStop the borrowed coin goes back to the pool when Go is left.
			borrow.revertOnStop = true;

			// The serial list runs its children one after another: first, the wait, the parallel
			// list, parallel done, the two conditionals, the loop and the change to Rest.
			ActionList serial = List(go, "Serial", RunType.serial);
			Log(serial, "first");
			// No duration is set, and the expected log shows this delay lasting one second.
			Log(Add<DelayedAction>(serial, "Wait a second"), "after a second");
			// The parallel list starts all its children at once, so parallel now logs immediately
			// and the list ends with the slower of half a second and three frames.
			ActionList parallel = List(serial, "Parallel", RunType.parallel);
			DelayedAction half = Add<DelayedAction>(parallel, "Wait half");
			half.duration.value = 0.5f;
			Log(half, "after half");
			Add<FrameDelayedAction>(parallel, "Wait frames").framesToWait.value = 3;
			Log(parallel.transform.Find("Wait frames"), "after frames");
			Log(parallel, "parallel now");
			Log(serial, "parallel done");
			ConditionalAction ifGo = IfInGo(serial, "If in Go", false);
			Log(ifGo, "then");
			// The child named Else is the branch taken when the condition fails.
			Log(Add<ActionList>(ifGo, "Else"), "else");
			ConditionalAction ifNotGo = IfInGo(serial, "If not in Go", true);
			Log(ifNotGo, "then negated");
			// Renamed to Else log; the expected output, with else negated and no then negated,
			// shows it runs as the else branch.
			Log(ifNotGo, "else negated").name = "Else log";
			LoopingAction loop = Add<LoopingAction>(serial, "Loop");
			loop.loops.value = 3;
			Log(loop, "loop");
			// Ends the serial list by leaving Go, which stops Borrow and returns the coin.
			Add<ChangeStateAction>(serial, "Rest").stateName.value = "Rest";

			List<string> logs = new List<string>();
			System.Action<string, string, LogType> onLog = (msg, trace, type) => logs.Add(msg.Trim());
			Debug.logged += onLog;
			try
			{
				StandIn.Step();
				Assert.Equal(new[] { "first" }, logs);
				// While borrowed, the coin sits active under the flow's object.
				GameObject coin = flow.transform.Find("Coin(Clone)").gameObject;
				Assert.True(coin.activeSelf);

				// After 1.01 s the wait has logged and the parallel list has started; three frames
				// later the frame wait logs, and one more second lets the half-second wait and
				// everything after it run.
				StandIn.RunSeconds(1.01f);
				Assert.Equal(new[] { "first", "after a second", "parallel now" }, logs);
				StandIn.RunFrames(3);
				Assert.Equal(new[] { "first", "after a second", "parallel now", "after frames" }, logs);
				StandIn.RunSeconds(1f);

				Assert.Equal(new[] { "first", "after a second", "parallel now", "after frames", "after half", "parallel done",
					"then", "else negated", "loop", "loop", "loop" }, logs);
				// Reaching Rest reverted Borrow: the coin is inactive and back under the Coins
				// pool.
				Assert.Equal("Rest", flow.CurrentStateName);
				Assert.False(coin.activeSelf);
				Assert.Same(coins.transform, coin.transform.parent);
			}
			finally
			{
				Debug.logged -= onLog;
			}
		}
	

		[Fact]
		public void LeavingAStateStopsItsRunningActionsAndRunsTheirStopChildren()
		{
			Scene.Start();
			StateMachine machine = new GameObject("Worker").AddComponent<StateMachine>();
			machine.InitialState.value = "Busy";
			State busy = Add<State>(machine, "Busy");
			Add<State>(machine, "Free");
			ActionList serial = List(busy, "Serial", RunType.serial);
			// The 1 s delay never finishes because the state is left first, so neither late nor
			// never is logged.
			Log(Add<DelayedAction>(serial, "Wait"), "late");
			Log(serial, "never");
			// The unmarked child logs on start; the child marked Stop logs when the bracket is
			// stopped.
			OnStartAndStopAction bracket = Add<OnStartAndStopAction>(busy, "Bracket");
			Log(bracket, "started");
			Log(bracket, "stopped").actionTypes = CATActionType.Stop;
			// The prefab's action halves the time scale and restores it on stop; InstancedAction
			// places a copy of it under Busy.
			GameObject prefab = StandIn.NewPrefab("Slow motion");
			SetTimeScaleAction slow = prefab.AddComponent<SetTimeScaleAction>();
			slow.value.value = 0.5f;
			slow.revertOnStop = true;
			Add<InstancedAction>(busy, "Instanced").prefab = slow;

			List<string> logs = new List<string>();
			System.Action<string, string, LogType> onLog = (msg, trace, type) => logs.Add(msg.Trim());
			Debug.logged += onLog;
			try
			{
				StandIn.Step();
				Assert.Equal(new[] { "started" }, logs);
				Assert.Equal(0.5f, Time.timeScale);
				Assert.Single(busy.GetComponentsInChildren<SetTimeScaleAction>());

				machine.ChangeState("Free", new CATContext(machine.gameObject));
				// Two seconds would have let the 1 s delay fire had Busy still been running.
				StandIn.RunSeconds(2f);
			}
			finally
			{
				Debug.logged -= onLog;
			}

			// Leaving Busy ran only the Stop child, restored the time scale to 1 and removed the
			// instanced copy.
			Assert.Equal(new[] { "started", "stopped" }, logs);
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(busy.GetComponentsInChildren<SetTimeScaleAction>());
		}

		[Fact]
		public void LoopWaitsItsDelayBetweenPassesAndASingleRandomListRunsOneChild()
		{
			Scene.Start();
			StateMachine machine = new GameObject("Looper").AddComponent<StateMachine>();
			LoopingAction loop = Add<LoopingAction>(machine, "Loop");
			loop.loops.value = 3;
			loop.delay.value = 0.5f;
			// Each pass runs one child chosen at random, so every line is heads or tails.
			ActionList pick = List(loop, "Pick", RunType.singleRandom);
			Log(pick, "heads");
			Log(pick, "tails");

			List<string> logs = new List<string>();
			System.Action<string, string, LogType> onLog = (msg, trace, type) => logs.Add(msg.Trim());
			Debug.logged += onLog;
			try
			{
				// The first pass logs on the first step, none more by 0.4 s, the second by 0.6 s
				// and the third within the last 2 s.
				StandIn.Step();
				Assert.Single(logs);
				StandIn.RunSeconds(0.4f);
				Assert.Single(logs);
				StandIn.RunSeconds(0.2f);
				Assert.Equal(2, logs.Count);
				StandIn.RunSeconds(2f);
			}
			finally
			{
				Debug.logged -= onLog;
			}

			Assert.Equal(3, logs.Count);
			Assert.All(logs, line => Assert.Contains(line, new[] { "heads", "tails" }));
			Assert.False(loop.IsRunning);

			// A single random list with no active child finishes at once.
			ActionList empty = List(machine, "Empty", RunType.singleRandom);
			Assert.True(empty.Run(new CATContext(machine.gameObject)).called);
		}

		[Fact]
		public void ValidateReportsWhatEachComponentChecks()
		{
			// Validate reads only the hierarchy, so no conductor is started.
			StandIn.Reset();
			StateMachine machine = new GameObject("Machine").AddComponent<StateMachine>();
			// The initial state names a state that does not exist, and Idle appears twice; both
			// are Errors on the machine.
			machine.InitialState.value = "Missing";
			Add<State>(machine, "Idle");
			Add<State>(machine, "Idle");
			ActionList list = List(machine, "List", RunType.parallel);
			// A State under a list and a LogAction under a LogAction are children their parents do
			// not accept; the stray State also warns that it belongs under a State Machine.
			Add<State>(list, "Stray");
			// A trigger inside a parallel list is the case the runType error rejects.
			Add<ChangeStateTrigger>(list, "Trigger").stateName.value = "Idle";
			Log(Log(machine, "outer"), "inner");
			Add<DelayedAction>(machine, "Wait").duration.value = -1f;
			Add<ConditionalAction>(machine, "If");
			// Counts read from a global value whose name was left empty.
			Add<FrameDelayedAction>(machine, "Frames").framesToWait.referenceTarget.type = CATargetType.Global;
			Add<LoopingAction>(machine, "Loop").loops.referenceTarget.type = CATargetType.Global;

			List<string> found = new List<string>();
			foreach (CATComponent component in machine.GetComponentsInChildren<CATComponent>())
				foreach (ValidationResult result in component.Validate())
					found.Add(result.component.name + " " + result.type + " " + result.name + ": " + result.message);

			Assert.Contains("Machine Error states: More than one state has the name Idle. This will cause undefined results when switching to this state. Please rename one of the duplicates.", found);
			Assert.Contains("Machine Error InitialState: State named 'Missing' does not exist. Please create it or update the field.", found);
			Assert.Equal(new[] { "List Warning Stray: Child Stray is not allowed and will be ignored.", "Log outer Warning Log inner: Child Log inner is not allowed and will be ignored." },
				found.FindAll(line => line.Contains("not allowed")));
			Assert.Contains("Stray Warning : Please move this State to be a child of a State Machine.", found);
			Assert.Contains("List Error runType: Run Type can not be set to Parallel with Triggers.", found);
			Assert.Contains("Wait Error duration: Delay must be greater than 0.", found);
			Assert.Contains("If Error ConditionalAction: You need at least one Condition childed to Conditional Action.", found);
			Assert.Contains("Frames Error framesToWait: Reference Name not set!", found);
			Assert.Contains("Loop Error loops: Reference Name not set!", found);
		}
	}
}
