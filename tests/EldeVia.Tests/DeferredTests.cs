/*
 * Pins down how Deferred chains run: callbacks and errbacks are called in the order they were
 * added, each getting the previous result plus the extra arguments given when it was added. A
 * failure, whether an exception or any other value, skips callbacks until an errback returns a
 * plain result, and a thrown exception turns the chain back to failure. GatherResults and
 * DeferredList combine several deferreds. A callback or a coroutine that hands back a pending
 * Deferred waits for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace EldeVia.Tests
{
	public class DeferredTests
	{
		[Fact]
		public void CallbacksRunInOrderWithTheirArgsAndPassOnTheirResults()
		{
			List<string> seen = new List<string>();
			Deferred d = new Deferred();
			// Traced: 1 gives "1+a" and returns 2; the second callback was added with no args, so
			// it logs "2+0" and returns 20; AddBoth then gets 20 with "x" and "y".
			d.AddCallback((res, args) => { seen.Add(res + "+" + args[0]); return (int)res + 1; }, "a")
				.AddCallback((res, args) => { seen.Add(res + "+" + args.Length); return (int)res * 10; })
				.AddBoth((res, args) => { seen.Add("both " + res + " " + args[0] + args[1]); return res; }, "x", "y");
			// Nothing runs until Callback supplies the first result.
			Assert.False(d.called);

			d.Callback(1);

			Assert.Equal(new[] { "1+a", "2+0", "both 20 xy" }, seen);
			Assert.Equal(20, d.result);
			// A callback added after the result comes runs at once.
			d.AddCallback((res, args) => { seen.Add("late " + res); return res; });
			Assert.Equal("late 20", seen[3]);
		}

		[Fact]
		public void FailuresGoToTheErrbacksUntilOneRecovers()
		{
			List<string> seen = new List<string>();
			// Traced: "boom" skips the first callback; the first errback returns the exception,
			// which keeps the chain failing, so "skipped" never runs. The next errback returns 7,
			// so the callback gets 7 and throws "again", which goes to the last errback.
			Deferred.Fail(new InvalidOperationException("boom"))
				.AddCallback((res, args) => { seen.Add("callback"); return res; })
				.AddErrback((err, args) => { seen.Add("errback " + ((Exception)err).Message); return err; })
				.AddCallback((res, args) => { seen.Add("skipped"); return res; })
				.AddErrback((err, args) => { seen.Add("recovered"); return 7; })
				.AddCallback((res, args) => { seen.Add("callback " + res); throw new Exception("again"); })
				.AddErrback((err, args) => { seen.Add("errback " + ((Exception)err).Message); return null; });

			Assert.Equal(new[] { "errback boom", "recovered", "callback 7", "errback again" }, seen);

			// An error that is not an exception still goes to the errbacks.
			string got = null;
			// false is not an exception, yet it still goes to the errback and not the callback.
			Deferred.Fail(false).AddCallback((r, a) => { got = "callback"; return r; }).AddErrback((r, a) => { got = "errback " + r; return r; });
			Assert.Equal("errback False", got);
		}

		[Fact]
		public void TheLogsErrbackLogsAnErrorThatIsNotAnException()
		{
			List<string> logged = new List<string>();
			logObserver observer = m => logged.Add(m.severity + " " + m.message);
			Log.getInstance().addLogObserver(observer);
			object seen = null;
			// deferr logs the error at error severity and passes it on unchanged, which AddBoth
			// then sees. The observer is removed straight after so later tests do not feed it.
			Deferred.Fail("no path").AddErrback(Log.getInstance().deferr).AddBoth((r, a) => seen = r);
			Log.getInstance().removeLogObserver(observer);

			Assert.Equal(new[] { "error no path" }, logged);
			Assert.Equal("no path", seen);
		}

		[Fact]
		public void GatherResultsKeepsTheInputOrderWhateverOrderTheyResolveIn()
		{
			Deferred first = new Deferred(), second = new Deferred();
			List<object> results = null;
			Deferred.GatherResults(new List<Deferred> { first, Deferred.Succeed("now"), second })
				.AddCallback((res, args) => { results = (List<object>)res; return res; });

			// Resolving only second does not fire the gather: first is still pending, while
			// Succeed("now") is already resolved.
			second.Callback(2);
			Assert.Null(results);
			first.Callback(1);

			Assert.Equal(new object[] { 1, "now", 2 }, results);

			bool empty = false;
			// An empty list resolves at once with an empty result list.
			Deferred.GatherResults(new List<Deferred>()).AddCallback((res, args) => { empty = ((List<object>)res).Count == 0; return res; });
			Assert.True(empty);
		}

		[Fact]
		public void DeferredListPutsEachResultInItsOwnSlotBesidePlainValues()
		{
			Deferred first = new Deferred(), second = new Deferred();
			List<DeferredListEntry> entries = null;
			// The plain string takes a slot of its own as a success, between the two deferreds.
			new DeferredList(new object[] { first, "plain", second }).AddCallback((res, args) => { entries = (List<DeferredListEntry>)res; return res; });
			first.Callback(11);
			Exception error = new Exception("lost");
			second.Errback(error);

			Assert.Equal(new object[] { 11, "plain", error }, entries.ConvertAll(e => e.result));
			Assert.Equal(new[] { true, true, false }, entries.ConvertAll(e => e.isSuccess));
		}

		[Fact]
		public void ACallbackThatReturnsADeferredHoldsTheChainUntilItResolves()
		{
			Deferred inner = new Deferred();
			object last = null;
			// The first callback returns the still-pending inner, so the second callback has to
			// wait for it.
			Deferred.Succeed(1).AddCallback((res, args) => inner).AddCallback((res, args) => last = res);
			Assert.Null(last);
			inner.Callback("inner");
			Assert.Equal("inner", last);
		}

		public class Waiter : MonoBehaviour
		{
			public List<string> steps = new List<string>();

			/// <summary>
			/// Yielding the Deferred pauses the coroutine until it resolves, and then d.result is
			/// available.
			/// </summary>
			public IEnumerator WaitFor(Deferred d)
			{
				steps.Add("waiting");
				yield return d;
				steps.Add("resumed with " + d.result);
			}
		}

		[Fact]
		public void ACoroutineThatYieldsADeferredWaitsUntilItResolves()
		{
			StandIn.Reset();
			Waiter waiter = new GameObject("waiter").AddComponent<Waiter>();
			Deferred d = new Deferred();
			waiter.StartCoroutine(waiter.WaitFor(d));

			// Five frames pass while d is unresolved, and the coroutine stays at its yield.
			StandIn.RunFrames(5);
			Assert.Equal(new[] { "waiting" }, waiter.steps);

			d.Callback("done");
			StandIn.RunFrames(2);
			Assert.Equal(new[] { "waiting", "resumed with done" }, waiter.steps);
		}
	}
}
