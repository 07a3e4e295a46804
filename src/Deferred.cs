using System;
using System.Collections.Generic;
using EldeVia;

namespace EldeVia
{
	/// <summary>
	/// A result that arrives later. Callbacks run in the order they were added; each one's return
	/// value is the result that the next one sees. A result that is an Exception, or an Errback,
	/// sends the chain to the errbacks until one returns a value that is not an Exception. A callback
	/// that returns a Deferred holds the chain until that one resolves. Yielding a Deferred in a
	/// coroutine waits until it has resolved.
	/// </summary>
	public class Deferred : UnityEngine.CustomYieldInstruction
	{
		class Link
		{
			public CallbackFunction callback;
			public CallbackFunction errback;
			public object[] args;
		}

		List<Link> chain = new List<Link>();
		bool failed;
		bool running;
		bool paused;

		public object result;
		public bool called;

		public override bool keepWaiting { get { return !called || paused; } }

		public static Deferred Succeed(object result)
		{
			Deferred d = new Deferred();
			d.Callback(result);
			return d;
		}

		public static Deferred Fail(object error)
		{
			Deferred d = new Deferred();
			d.Errback(error);
			return d;
		}

		/// <summary>
		/// Resolves with a List&lt;object&gt; of the results in input order once every Deferred has
		/// reported.
		/// </summary>
		public static Deferred GatherResults(List<Deferred> deferreds)
		{
			return new DeferredList(deferreds).AddCallback(delegate(object res, object[] args) {
				List<object> results = new List<object>();
				foreach (DeferredListEntry entry in (List<DeferredListEntry>)res)
					results.Add(entry.result);
				return results;
			});
		}

		public Deferred AddCallback(CallbackFunction callback, params object[] args)
		{
			return AddCallbacks(callback, null, args);
		}

		public Deferred AddErrback(CallbackFunction errback, params object[] args)
		{
			return AddCallbacks(null, errback, args);
		}

		public Deferred AddBoth(CallbackFunction callback, params object[] args)
		{
			return AddCallbacks(callback, callback, args);
		}

		Deferred AddCallbacks(CallbackFunction callback, CallbackFunction errback, object[] args)
		{
			chain.Add(new Link { callback = callback, errback = errback, args = args ?? new object[0] });
			if (called)
				RunCallbacks();
			return this;
		}

		public void Callback(object res)
		{
			Resolve(res, res is Exception);
		}

		public void Errback(object error)
		{
			Resolve(error, true);
		}

		void Resolve(object res, bool isFailure)
		{
			if (called)
				throw new InvalidOperationException("Deferred already called");
			called = true;
			result = res;
			failed = isFailure;
			RunCallbacks();
		}

		void RunCallbacks()
		{
			// A callback that adds to this chain while it runs is picked up by the loop below.
			if (running || paused)
				return;
			running = true;
			try
			{
				while (chain.Count > 0 && !paused)
				{
					Link link = chain[0];
					chain.RemoveAt(0);
					CallbackFunction fn = failed ? link.errback : link.callback;
					if (fn == null)
						continue;
					try
					{
						result = fn(result, link.args);
						failed = result is Exception;
					}
					catch (Exception e)
					{
						result = e;
						failed = true;
					}

					Deferred inner = result as Deferred;
					if (inner != null && inner != this)
					{
						paused = true;
						inner.AddBoth(delegate(object innerResult, object[] p) {
							paused = false;
							result = innerResult;
							failed = innerResult is Exception || inner.failed;
							RunCallbacks();
							return innerResult;
						});
					}
				}
			}
			finally
			{
				running = false;
			}
		}
	}
}

public class DeferredListEntry
{
	public bool isSuccess; // Is this a success or an error
	public object result; // The result returned by the deferred.
	public DeferredListEntry(bool success, object res)
	{
		isSuccess = success;
		result = res;
	}
}

/// <summary>
/// Resolves with the results list in input order once every Deferred in the input has reported.
/// Plain values count as successes straight away.
/// </summary>
public class DeferredList : Deferred
{

	private List<DeferredListEntry> results;
	int remain;
	bool ready;

	public DeferredList(System.Collections.IEnumerable dfrds)
	{
		results = new List<DeferredListEntry>();
		remain = 0;
		ready = false;

		foreach (object d in dfrds)
		{
			if (!(d is Deferred))
			{
				// Just a normal value, add it in.
				results.Add(new DeferredListEntry(true, d));
			}
			else
			{
				// It's a deferred. Add it in and add a callback.
				results.Add(new DeferredListEntry(false, null));
				(d as Deferred).AddBoth(GotResult, new object[1] { results.Count - 1 });
				remain++;
			}
		}

		// Set only after the loop, so a Deferred that was already finished and reports during the
		// loop cannot fire the callback before the remaining entries are added.
		ready = true;

		// Does this already have a result?
		if (remain == 0 && !called)
		{
			Callback(results);
		}
	}

	// Got a result when processing a deferred in the list.
	private object GotResult(object result, object[] args)
	{
		remain--;
		// Any result that is an Exception is marked as a failure. The result is still stored, and
		// passed on unchanged by the return below.
		results[(int)args[0]].isSuccess = (result as Exception) == null;
		results[(int)args[0]].result = result;

		// Do we have all of the results?
		if (ready && remain == 0 && !called)
		{
			// Got all of the results!
			Callback(results);
		}

		return result;
	}
}
