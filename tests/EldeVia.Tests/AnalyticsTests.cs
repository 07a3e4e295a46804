/*
 * Tests the analytics actions. Each test places the actions as named children of a state in a
 * machine built by ValueTests.Machine, sets their fields, and runs StandIn.Step so the state runs
 * them. It then reads what StandIn recorded. Sent finds events by name in StandIn.AnalyticsEvents,
 * and the assertions compare the sent data, the user id and PerformanceReporting.enabled with the
 * values that were set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class AnalyticsTests
	{
		/// <summary>
		/// Returns the data of the first recorded event with this name, or null when none was sent.
		/// The assertions index the result directly, so a missing event fails them with a
		/// NullReferenceException rather than an assertion message.
		/// </summary>
		static IDictionary<string, object> Sent(string name)
		{
			foreach (StandIn.AnalyticsRecord record in StandIn.AnalyticsEvents)
				if (record.name == name)
					return record.data;
			return null;
		}

		/// <summary>
		/// Shorthand for the component of type T on the child named name under the state object,
		/// looked up through Scene.Child.
		/// </summary>
		static T Action<T>(GameObject state, string name) where T : Component
		{
			return Scene.Child<T>(state, name);
		}

		[Fact]
		public void EachAnalyticsActionSendsItsEventWithItsFieldsAndItsChildValues()
		{
			Scene.Start();
			StateMachine shop = ValueTests.Machine("Shop", "Open");
			GameObject open = Scene.Child<State>(shop.gameObject, "Open").gameObject;
			AnalyticsScreenVisitAction visit = Action<AnalyticsScreenVisitAction>(open, "Visit");
			// With ScreenName.None the custom name is what screen_name is expected to carry. The
			// IntegerValueComponent child "coins" is expected as an extra field of the same event.
			visit.screenName = EldeVia.CAT.ScreenName.None;
			visit.customScreenName.value = "Bazaar";
			Scene.Child<IntegerValueComponent>(visit.gameObject, "coins").value = 12;
			AnalyticsIAPTransactionAction buy = Action<AnalyticsIAPTransactionAction>(open, "Buy");
			buy.transactionContext.value = "store";
			buy.price.value = 0.99f;
			buy.itemId.value = "gem pack";
			buy.level.value = "Town";
			AnalyticsItemSpentAction spend = Action<AnalyticsItemSpentAction>(open, "Spend");
			// The enum currency type is expected in the event as its name, the string "Premium",
			// not as a number; store_type below is checked the same way.
			spend.currencyType = EldeVia.CAT.AcquisitionType.Premium;
			spend.transactionContext.value = "crafting";
			spend.amount.value = 2f;
			spend.itemId.value = "gem";
			AnalyticsStoreItemClickAction click = Action<AnalyticsStoreItemClickAction>(open, "Click");
			click.itemId.value = "sword";
			click.itemName.value = "Short sword";
			Action<AnalyticsStoreOpenedAction>(open, "Opened").storeType = EldeVia.CAT.StoreType.Premium;
			Action<AnalyticsTutorialCompleteAction>(open, "Tutorial").tutorialId.value = "basics";
			Action<AnalyticsSetUserIdAction>(open, "User").userId.value = "player-7";
			Action<AnalyticsEnablePerformanceReportingAction>(open, "Reporting").enable.value = true;

			// A single step is enough for the state to run every action set up above before the
			// records are read.
			StandIn.Step();

			Assert.Equal("Bazaar", Sent("screen_visit")["screen_name"]);
			Assert.Equal(12, Sent("screen_visit")["coins"]);
			Assert.Equal("store", Sent("iap_transaction")["transaction_context"]);
			Assert.Equal(0.99f, Sent("iap_transaction")["price"]);
			Assert.Equal("gem pack", Sent("iap_transaction")["item_id"]);
			Assert.Equal("Town", Sent("iap_transaction")["level"]);
			Assert.Equal("Premium", Sent("item_spent")["currency_type"]);
			Assert.Equal(2f, Sent("item_spent")["amount"]);
			Assert.Equal("gem", Sent("item_spent")["item_id"]);
			Assert.Equal("crafting", Sent("item_spent")["transaction_context"]);
			Assert.Equal("Short sword", Sent("store_item_click")["item_name"]);
			Assert.Equal("Premium", Sent("store_opened")["store_type"]);
			Assert.Equal("basics", Sent("tutorial_complete")["tutorial_id"]);
			Assert.Equal("player-7", StandIn.AnalyticsUserId);
			Assert.True(PerformanceReporting.enabled);
		}

		[Fact]
		public void ANamedScreenIsSentByItsNameAndPerformanceReportingIsSwitchedOff()
		{
			Scene.Start();
			// Switched on first, so the false read at the end shows that the action turned it off.
			PerformanceReporting.enabled = true;
			StateMachine menu = ValueTests.Machine("Menu", "Show");
			GameObject show = Scene.Child<State>(menu.gameObject, "Show").gameObject;
			Action<AnalyticsScreenVisitAction>(show, "Visit").screenName = EldeVia.CAT.ScreenName.MainMenu;
			Action<AnalyticsEnablePerformanceReportingAction>(show, "Reporting").enable.value = false;

			StandIn.Step();

			Assert.Equal("MainMenu", Sent("screen_visit")["screen_name"]);
			Assert.False(PerformanceReporting.enabled);
		}

		[Fact]
		public void FirstInteractionIsSentOncePerDeviceWhenAskedAndEachTimeOtherwise()
		{
			Scene.Start();
			// Scene.Start runs once, outside the loop, so the second pass runs under the same
			// setup even though it builds a fresh Door machine.
			for (int i = 0; i < 2; i++)
			{
				StateMachine door = ValueTests.Machine("Door", "Touched");
				GameObject touched = Scene.Child<State>(door.gameObject, "Touched").gameObject;
				AnalyticsFirstInteractionAction once = Action<AnalyticsFirstInteractionAction>(touched, "Once");
				once.actionID.value = "door";
				once.onlyRunOnce.value = true;
				Action<AnalyticsFirstInteractionAction>(touched, "Always").actionID.value = "knock";
				StandIn.Step();
			}

			List<object> ids = new List<object>();
			foreach (StandIn.AnalyticsRecord record in StandIn.AnalyticsEvents)
				if (record.name == "first_interaction")
					ids.Add(record.data["action_id"]);
			// Pass one sends "door" and then "knock"; pass two sends only "knock", because the
			// onlyRunOnce action does not send its id a second time.
			Assert.Equal(new object[] { "door", "knock", "knock" }, ids);
		}
	}
}
