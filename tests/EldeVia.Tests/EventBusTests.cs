/*
 * Exercises CATEventManager delivery. Local events go through the NameService instance and global
 * ones through the static methods. The tests cover once-only subscriptions, unsubscribing, and a
 * throwing subscriber that does not stop later subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class EventBusTests
	{
		[Fact]
		public void LocalEventsReachTheirSubscribersWithTheData()
		{
			Conductor conductor = Scene.Start(typeof(NameService));
			// The NameService instance serves as the CATEventManager for local events.
			CATEventManager manager = conductor.GetLocalServiceByInterface<NameService>();
			List<string> seen = new List<string>();
			manager.Subscribe("Hit", e => seen.Add("always " + e.data + " from " + e.source.name + " owner " + e.context.owner.name));
			// The true flag makes this subscriber hear only the first "Hit".
			manager.Subscribe("Hit", e => seen.Add("once " + e.data), true);
			EventSubscription dropped = manager.Subscribe("Hit", e => seen.Add("dropped"));
			// The test expects this exception to be logged as an error while later subscribers
			// still run.
			manager.Subscribe("Hit", e => { throw new InvalidOperationException("bad subscriber"); });
			manager.Subscribe("Hit", e => seen.Add("after the throw"));
			dropped.Unsubscribe();
			string logged = null;
			// Only Error-level messages are captured, and the last one wins.
			Action<string, string, LogType> onLog = (msg, trace, type) => { if (type == LogType.Error) logged = msg; };
			Debug.logged += onLog;
			try
			{
				manager.FireEvent("Hit", 5);
				// Without data, e.data concatenates as empty, hence the double space in the
				// expected string.
				manager.FireEvent("Hit");
				// "Miss" has no subscribers and adds nothing.
				manager.FireEvent("Miss", 1);
			}
			finally
			{
				Debug.logged -= onLog;
			}

			Assert.Equal(new[] { "always 5 from NameService owner NameService", "once 5", "after the throw", "always  from NameService owner NameService", "after the throw" }, seen);
			Assert.Contains("bad subscriber", logged);
		}

		[Fact]
		public void GlobalEventsReachEverySubscriberUntilUnsubscribed()
		{
			Conductor conductor = Scene.Start(typeof(NameService));
			List<string> seen = new List<string>();
			EventSubscription always = CATEventManager.SubscribeGlobal("GlobalBusTest", e => seen.Add("always " + e.data + " " + e.source.name));
			CATEventManager.SubscribeGlobal("GlobalBusTest", e => seen.Add("once"), true);
			// A throwing once-only subscriber is expected not to disturb the others.
			CATEventManager.SubscribeGlobal("GlobalBusTest", e => { throw new Exception("bad"); }, true);

			CATEventManager.FireGlobalEvent(conductor.gameObject, "GlobalBusTest", 1);
			CATEventManager.FireGlobalEvent(conductor.gameObject, "GlobalBusTest");
			always.Unsubscribe();
			// Nothing is heard here: "always" was unsubscribed and both once-only subscribers are
			// used up.
			CATEventManager.FireGlobalEvent(conductor.gameObject, "GlobalBusTest", 3);

			Assert.Equal(new[] { "always 1 Conductor", "once", "always  Conductor" }, seen);
		}
	}
}
