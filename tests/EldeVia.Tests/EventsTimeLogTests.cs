using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class EventsTimeLogTests
	{
		static T Add<T>(Component parent, string name) where T : Component
		{
			return Scene.Child<T>(parent.gameObject, name);
		}

		[Fact]
		public void ActionsFireEventsSetTheTimeScaleThatAConditionReadsAndLogAValue()
		{
			Scene.Start();
			ValueHolder.Globals["EVTScore"] = new IntegerValue(7);
			StateMachine hub = new GameObject("Hub").AddComponent<StateMachine>();
			GameObject target = new GameObject("Target");

			StateMachine clock = new GameObject("Clock").AddComponent<StateMachine>();
			Add<SetTimeScaleAction>(clock, "Slow down").value.value = 0.25f;
			ConditionalAction ifSlow = Add<ConditionalAction>(clock, "If slow");
			TimeScaleCondition slow = Add<TimeScaleCondition>(ifSlow, "Quarter speed");
			slow.comparisonType = ComparisonType.Equal;
			slow.comparison.value = 0.25f;
			FireEventAction ping = Add<FireEventAction>(ifSlow, "Ping the hub");
			ping.target.type = CATargetType.Named;
			ping.target.named = "Hub";
			ping.eventName.value = "EVTPing";
			FireEventAction shout = Add<FireEventAction>(ifSlow, "Else shout");
			shout.target.type = CATargetType.None;
			shout.eventName.value = "EVTShout";
			LogAction log = Add<LogAction>(clock, "Log score");
			log.type = DebugTypes.Warning;
			log.message.value = "Score";
			log.value.isGlobal = true;
			log.value.referenceName = "EVTScore";

			List<string> seen = new List<string>();
			hub.Subscribe("EVTPing", e => seen.Add("ping from " + e.context.owner.name + " data " + (e.data ?? "none")));
			CATEventManager.SubscribeGlobal("EVTShout", e => seen.Add("shout"));
			System.Action<string, string, LogType> onLog = (msg, trace, type) => seen.Add(type + ": " + msg);
			Debug.logged += onLog;
			try
			{
				StandIn.Step();
				Assert.Equal(0.25f, Time.timeScale);
				Assert.Equal(new[] { "ping from Clock data none", "Warning: Score 7 " }, seen);

				// Back at full speed the condition fails and the else branch fires the global event.
				seen.Clear();
				Time.timeScale = 1f;
				ifSlow.Run(new CATContext(clock.gameObject));
				Assert.Equal(new[] { "shout" }, seen);
			}
			finally
			{
				Debug.logged -= onLog;
			}
		}
	}
}
