using System;
using System.Collections.Generic;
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

		int i = 0;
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
				(d as Deferred).AddBoth(GotResult, new object[1] { i++ });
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
