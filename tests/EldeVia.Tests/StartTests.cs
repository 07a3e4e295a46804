/*
 * Checks the Conductor's start-up and its delayed calls. It initializes each child service once
 * and answers lookups by interface or by concrete type. It runs callbacks queued before start, or
 * at once after start, and stops its services when destroyed. CallLater delays are counted in
 * scaled game time.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class StartTests
	{
		/// <summary>A service that counts how often the Conductor initializes and stops it.</summary>
		public class CountingService : ServiceBehaviour, IService
		{
			/// <summary>
			/// Public counters so the test can read them after frames run and after destruction.
			/// </summary>
			public int initialized, stopped;
			public void Initialize(Conductor conductor) { initialized++; }
			public Deferred Stop() { stopped++; return Deferred.Succeed(true); }
		}

		[Fact]
		public void ConductorInitializesItsServicesOnceAndRunsTheWaitingCallbacks()
		{
			Conductor conductor = Scene.NewConductor();
			NameService names = Scene.AddService<NameService>(conductor);
			CountingService counting = Scene.AddService<CountingService>(conductor);
			List<string> calls = new List<string>();
			// Queued before start. The recorded text shows the callback runs only once Started is
			// already true.
			conductor.CallOnInitialized(c => calls.Add("before:" + c.Started));
			Assert.False(conductor.Started);

			StandIn.RunFrames(3);

			Assert.True(conductor.Started);
			Assert.Same(conductor, Conductor.GetConductor());
			Assert.Equal(1, counting.initialized);
			Assert.Same(names, conductor.GetLocalServiceByInterface<INameService>());
			// The same service is found by its concrete type as well as by its interface.
			Assert.Same(names, conductor.GetLocalServiceByInterface<NameService>());
			Assert.Same(counting, conductor.GetLocalServiceByInterface<CountingService>());
			// No storage service was added, so this lookup returns null rather than throwing.
			Assert.Null(conductor.GetLocalServiceByInterface<EldeVia.Storage.IStorageService>());
			Assert.Equal(new[] { "before:True" }, calls);

			// Once the Conductor has started, a new callback runs at once, within
			// CallOnInitialized.
			conductor.CallOnInitialized(c => calls.Add("after"));
			Assert.Equal(new[] { "before:True", "after" }, calls);

			// Destroying the Conductor's GameObject stops each service once and clears what
			// GetConductor returns.
			Object.DestroyImmediate(conductor.gameObject);
			Assert.Equal(1, counting.stopped);
			Assert.Null(Conductor.GetConductor());
		}

		[Fact]
		public void CallLaterRunsAfterItsDelayInGameTimeUnlessCancelled()
		{
			Conductor conductor = Scene.Start(typeof(NameService));
			int ran = 0, cancelledRan = 0;
			conductor.CallLater(p => ran++, 0.5f);
			DelayedCall cancelled = conductor.CallLater(p => cancelledRan++, 0.5f);

			// 0.4 s is short of the 0.5 s delay, so neither call has run yet. Cancelling now keeps
			// the second from ever running.
			StandIn.RunSeconds(0.4f);
			Assert.Equal(0, ran);
			cancelled.Cancel();
			StandIn.RunSeconds(0.2f);
			Assert.Equal(1, ran);
			Assert.Equal(0, cancelledRan);

			// Game time: at half speed the same delay takes twice as long.
			Time.timeScale = 0.5f;
			conductor.CallLater(p => ran++, 0.5f);
			// 0.8 s at scale 0.5 is only 0.4 s of game time. The next 0.3 s brings it to 0.55 s,
			// past the delay.
			StandIn.RunSeconds(0.8f);
			Assert.Equal(1, ran);
			StandIn.RunSeconds(0.3f);
			Assert.Equal(2, ran);
		}
	}
}
