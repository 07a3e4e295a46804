// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

namespace UnityEngine.Analytics
{
	public enum AcquisitionType
	{
		Soft,
		Premium
	}

	public enum StoreType
	{
		Soft,
		Premium
	}

	public enum AnalyticsResult
	{
		Ok
	}

	/// <summary>Nothing leaves the machine: the user id and each event sent are kept for the host
	/// (StandIn.AnalyticsUserId, StandIn.AnalyticsEvents) until the next Reset.</summary>
	public static class Analytics
	{
		public static AnalyticsResult SetUserId(string userId)
		{
			StandIn.s_AnalyticsUserId = userId;
			return AnalyticsResult.Ok;
		}
	}

	/// <summary>The standard events: each is kept under its event name with its parameters, the
	/// optional ones that were left null left out, and the caller's eventData added.</summary>
	public static class AnalyticsEvent
	{
		public static AnalyticsResult ScreenVisit(string customScreenName, IDictionary<string, object> eventData = null)
		{
			return Send("screen_visit", eventData, "screen_name", customScreenName);
		}

		public static AnalyticsResult IAPTransaction(string transactionContext, float price, string itemId, string itemType = null, string level = null, string transactionId = null, IDictionary<string, object> eventData = null)
		{
			return Send("iap_transaction", eventData, "transaction_context", transactionContext, "price", price, "item_id", itemId, "item_type", itemType, "level", level, "transaction_id", transactionId);
		}

		public static AnalyticsResult ItemSpent(AcquisitionType currencyType, string transactionContext, float amount, string itemId, string itemType = null, string level = null, string transactionId = null, IDictionary<string, object> eventData = null)
		{
			return Send("item_spent", eventData, "currency_type", currencyType.ToString(), "transaction_context", transactionContext, "amount", amount, "item_id", itemId, "item_type", itemType, "level", level, "transaction_id", transactionId);
		}

		public static AnalyticsResult StoreItemClick(StoreType storeType, string itemId, string itemName = null, IDictionary<string, object> eventData = null)
		{
			return Send("store_item_click", eventData, "store_type", storeType.ToString(), "item_id", itemId, "item_name", itemName);
		}

		public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null)
		{
			return Send("store_opened", eventData, "store_type", storeType.ToString());
		}

		public static AnalyticsResult TutorialComplete(string tutorialId = null, IDictionary<string, object> eventData = null)
		{
			return Send("tutorial_complete", eventData, "tutorial_id", tutorialId);
		}

		public static AnalyticsResult FirstInteraction(string actionId = null, IDictionary<string, object> eventData = null)
		{
			return Send("first_interaction", eventData, "action_id", actionId);
		}

		static AnalyticsResult Send(string name, IDictionary<string, object> eventData, params object[] pairs)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			for (int i = 0; i < pairs.Length; i += 2)
				if (pairs[i + 1] != null) data[(string)pairs[i]] = pairs[i + 1];
			if (eventData != null)
				foreach (KeyValuePair<string, object> kv in eventData) data[kv.Key] = kv.Value;
			StandIn.s_AnalyticsEvents.Add(new StandIn.AnalyticsRecord(name, data));
			return AnalyticsResult.Ok;
		}
	}

	public static class PerformanceReporting
	{
		public static bool enabled { get; set; }
	}
}

namespace UnityEngine
{
	public static partial class StandIn
	{
		/// <summary>An analytics event as sent: its name and its data.</summary>
		public sealed class AnalyticsRecord
		{
			public readonly string name;
			public readonly IDictionary<string, object> data;

			internal AnalyticsRecord(string name, IDictionary<string, object> data)
			{
				this.name = name;
				this.data = data;
			}
		}

		internal static readonly List<AnalyticsRecord> s_AnalyticsEvents = new List<AnalyticsRecord>();
		internal static string s_AnalyticsUserId;

		/// <summary>The analytics events sent since the last Reset, in order.</summary>
		public static IList<AnalyticsRecord> AnalyticsEvents { get { return s_AnalyticsEvents.AsReadOnly(); } }

		/// <summary>The id last given to Analytics.SetUserId (null after Reset).</summary>
		public static string AnalyticsUserId { get { return s_AnalyticsUserId; } }

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void ResetAnalyticsWithEngine()
		{
			Resetting += () =>
			{
				s_AnalyticsEvents.Clear();
				s_AnalyticsUserId = null;
				PerformanceReporting.enabled = false;
			};
		}
	}
}
