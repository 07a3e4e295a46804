/*
 * Checks that actions on a state machine change Time.timeScale, fire events and write log lines,
 * and that TimeScaleCondition compares the current scale. Each test calls Scene.Start, builds a
 * machine whose actions and conditions are child components made through Add, advances the host
 * with StandIn, and records what happens through event subscriptions and Debug.logged.
 * Time.timeScale and ValueHolder.Globals are shared by the whole scene, so each test sets what it
 * later reads, and log handlers are removed in finally blocks so a failing assertion leaves no
 * handler attached.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class EventsTimeLogTests
	{
		/// <summary>
		/// Creates a child GameObject called name under the parent's object and adds a T to it; the
		/// expected lines in the first test follow the order in which these children are added.
		/// </summary>
		static T Add<T>(Component parent, string name) where T : Component
		{
			return Scene.Child<T>(parent.gameObject, name);
		}

		[Fact]
		public void ActionsFireEventsSetTheTimeScaleThatAConditionReadsAndLogAValue()
		{
			Scene.Start();
			// Registered before the step so that the log action's global reference to EVTScore
			// reads 7 when it runs.
			ValueHolder.Globals["EVTScore"] = new IntegerValue(7);
			StateMachine hub = new GameObject("Hub").AddComponent<StateMachine>();
			GameObject target = new GameObject("Target");

			StateMachine clock = new GameObject("Clock").AddComponent<StateMachine>();
			Add<SetTimeScaleAction>(clock, "Slow down").value.value = 0.25f;
			ConditionalAction ifSlow = Add<ConditionalAction>(clock, "If slow");
			TimeScaleCondition slow = Add<TimeScaleCondition>(ifSlow, "Quarter speed");
			slow.comparisonType = ComparisonType.Equal;
			slow.comparison.value = 0.25f;
			// Sent to the object named Hub with no data, so the hub's handler below writes "data
			// none".
			FireEventAction ping = Add<FireEventAction>(ifSlow, "Ping the hub");
			ping.target.type = CATargetType.Named;
			ping.target.named = "Hub";
			ping.eventName.value = "EVTPing";
			FireEventAction shout = Add<FireEventAction>(ifSlow, "Else shout");
			// With no target the event is global, so the SubscribeGlobal handler hears it rather
			// than the hub.
			shout.target.type = CATargetType.None;
			shout.eventName.value = "EVTShout";
			LogAction log = Add<LogAction>(clock, "Log score");
			log.type = DebugTypes.Warning;
			log.message.value = "Score";
			log.value.isGlobal = true;
			log.value.referenceName = "EVTScore";

			List<string> seen = new List<string>();
			// e.context.owner is the machine that fired the event (Clock here), not the hub that
			// receives it.
			hub.Subscribe("EVTPing", e => seen.Add("ping from " + e.context.owner.name + " data " + (e.data ?? "none")));
			CATEventManager.SubscribeGlobal("EVTShout", e => seen.Add("shout"));
			System.Action<string, string, LogType> onLog = (msg, trace, type) => seen.Add(type + ": " + msg);
			Debug.logged += onLog;
			try
			{
				StandIn.Step();
				Assert.Equal(0.25f, Time.timeScale);
				// A log line is the message followed by the value, each followed by a space, which
				// gives "Score 7 ".
				Assert.Equal(new[] { "ping from Clock data none", "Warning: Score 7 " }, seen);

				// Back at full speed the condition fails and the else branch fires the global event.
				seen.Clear();
				Time.timeScale = 1f;
				// Runs the conditional directly, with a context owned by Clock and no step, so
				// that only its branches run.
				ifSlow.Run(new CATContext(clock.gameObject));
				Assert.Equal(new[] { "shout" }, seen);
			}
			finally
			{
				Debug.logged -= onLog;
			}
		}
	
		/// <summary>
		/// Sets all three fields on the condition and evaluates it with an empty target list. The
		/// fields keep these values afterwards, so negate, once set below, also applies to every
		/// later call.
		/// </summary>
		static bool Check(TimeScaleCondition condition, ComparisonType type, float comparison, float range)
		{
			condition.comparisonType = type;
			condition.comparison.value = comparison;
			condition.range.value = range;
			return (bool)condition.Check(new CATContext(condition.gameObject), new List<GameObject>()).result;
		}

		[Fact]
		public void TimeScaleBlendsOverItsDurationAndTheConditionComparesIt()
		{
			Scene.Start();
			StateMachine machine = new GameObject("Clock").AddComponent<StateMachine>();
			SetTimeScaleAction blend = Add<SetTimeScaleAction>(machine, "Blend");
			blend.value.value = 0.5f;
			blend.duration.value = 1f;
			blend.mode = LoopMode.Loop;
			// Blends towards 0.5 over one second and plays only once.
			blend.loopCount.value = 1;
			TimeScaleCondition scale = Add<TimeScaleCondition>(machine, "Scale");

			StandIn.RunFrames(25);
			// 0.75 is halfway between 1 and 0.5, so 25 frames cover about half the duration.
			Assert.InRange(Time.timeScale, 0.74f, 0.76f);
			Assert.True(blend.IsRunning);
			StandIn.RunFrames(30);
			Assert.Equal(0.5f, Time.timeScale);
			Assert.False(blend.IsRunning);

			Assert.True(Check(scale, ComparisonType.Equal, 0.5f, 0f));
			Assert.False(Check(scale, ComparisonType.NotEqual, 0.5f, 0f));
			Assert.True(Check(scale, ComparisonType.GreaterThan, 0.4f, 0f));
			Assert.False(Check(scale, ComparisonType.GreaterThan, 0.5f, 0f));
			Assert.True(Check(scale, ComparisonType.LessThan, 0.6f, 0f));
			Assert.False(Check(scale, ComparisonType.LessThan, 0.5f, 0f));
			// InRange passes when the scale lies within range of comparison: 0.5 is within 0.2 of
			// 0.6 but not within 0.2 of 1.
			Assert.True(Check(scale, ComparisonType.InRange, 0.6f, 0.2f));
			Assert.False(Check(scale, ComparisonType.InRange, 1f, 0.2f));
			scale.negate.value = true;
			// Negate inverts the result, so the Equal check that passed above now fails.
			Assert.False(Check(scale, ComparisonType.Equal, 0.5f, 0f));

			// No duration: set at once and held until stopped, whatever the loop mode.
			SetTimeScaleAction hold = Add<SetTimeScaleAction>(new GameObject("Hold").transform, "Hold");
			hold.value.value = 0.25f;
			hold.mode = LoopMode.PingPong;
			hold.revertOnStop = true;
			hold.Run(new CATContext(hold.gameObject));
			StandIn.RunFrames(2);
			Assert.Equal(0.25f, Time.timeScale);
			hold.Stop();
			// With revertOnStop, stopping restores 0.5, the scale that was in force before hold
			// ran.
			Assert.Equal(0.5f, Time.timeScale);
		}

		[Fact]
		public void LogActionLogsAtItsLevelAndNothingWhenEmpty()
		{
			Scene.Start();
			StateMachine machine = new GameObject("Logger").AddComponent<StateMachine>();
			LogAction error = Add<LogAction>(machine, "Error");
			error.type = DebugTypes.Error;
			error.message.value = "broken";
			// With no message and no value set, this action logs nothing, so only two lines are
			// expected.
			Add<LogAction>(machine, "Empty");
			LogAction plain = Add<LogAction>(machine, "Plain");
			plain.value.isGlobal = true;
			plain.value.referenceName = "EVTLogLevel";
			// Set after the action is configured; the reference is read when the action runs
			// during the step.
			ValueHolder.Globals["EVTLogLevel"] = new StringValue("only the value");

			List<string> logs = new List<string>();
			System.Action<string, string, LogType> onLog = (msg, trace, type) => logs.Add(type + ": " + msg);
			Debug.logged += onLog;
			try
			{
				StandIn.Step();
			}
			finally
			{
				Debug.logged -= onLog;
			}
			// Each line's LogType comes from the action's type; the unset Plain action logs at the
			// plain Log level, and a value with no message still ends in a space.
			Assert.Equal(new[] { "Error: broken ", "Log: only the value " }, logs);
		}
	}
}
