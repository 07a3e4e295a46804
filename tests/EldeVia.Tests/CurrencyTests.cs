/*
 * Runs a purse StateMachine through currency actions and conditions against a
 * VirtualCurrencyService, then checks the final state and the balance. Gold fills any action's
 * currencyName and amount fields through reflection. GoldIs builds an equality check on the gold
 * balance.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.VirtualCurrencies;
using Xunit;

namespace EldeVia.Tests
{
	public class CurrencyTests
	{
		static void Ware(string name, int gold)
		{
			GameObject ware = new GameObject(name);
			// CanAffordCondition later finds the wares through this tag.
			ware.tag = "Ware";
			Price price = ware.AddComponent<Price>();
			price.currencyName.value = "gold";
			price.amount.value = gold;
		}

		/// <summary>
		/// T must declare public fields named currencyName (StringValue) and amount (IntegerValue).
		/// Otherwise GetField returns null and the cast call throws.
		/// </summary>
		static T Gold<T>(GameObject state, int amount) where T : Component
		{
			T action = Scene.Child<T>(state, typeof(T).Name);
			((EldeVia.CAT.Values.StringValue)typeof(T).GetField("currencyName").GetValue(action)).value = "gold";
			((EldeVia.CAT.Values.IntegerValue)typeof(T).GetField("amount").GetValue(action)).value = amount;
			return action;
		}

		static VirtualCurrencyCondition GoldIs(GameObject state, int amount, string yes)
		{
			VirtualCurrencyCondition gold = SceneTests.If<VirtualCurrencyCondition>(state, yes, "Wrong");
			gold.currencyName.value = "gold";
			gold.comparisonType = ComparisonType.Equal;
			// Compares the gold balance for equality with amount.
			gold.checkAmount.value = amount;
			return gold;
		}

		[Fact]
		public void CurrencyIsGrantedSpentUnlessShortAffordedByPriceAndReset()
		{
			Conductor conductor = Scene.Start(typeof(VirtualCurrencyService));
			IVirtualCurrencyService currency = conductor.GetLocalServiceByInterface<IVirtualCurrencyService>();
			Ware("Sword", 5);
			Ware("Castle", 500);
			StateMachine purse = ValueTests.Machine("Purse", "Earn");
			GameObject earn = Scene.Child<State>(purse.gameObject, "Earn").gameObject;
			GameObject rich = Scene.Child<State>(purse.gameObject, "Rich").gameObject;
			GameObject shop = Scene.Child<State>(purse.gameObject, "Shop").gameObject;
			foreach (string name in new[] { "Empty", "Broke", "Wrong" })
				Scene.Child<State>(purse.gameObject, name);
			// Order matters: grant 10, then spend 4, leaves 6 for the equality check that follows.
			Gold<GrantVirtualCurrencyAction>(earn, 10);
			Gold<SpendVirtualCurrencyAction>(earn, 4);
			VirtualCurrencyCondition six = GoldIs(earn, 6, "Rich");
			Gold<SpendVirtualCurrencyAction>(rich, 50);
			CanAffordCondition canAfford = SceneTests.If<CanAffordCondition>(rich, "Shop", "Broke");
			canAfford.item = new CATarget(CATargetType.Tagged, "Ware");
			// One passes only if exactly one tagged ware is affordable. At 6 gold the sword (5) is
			// and the castle (500) is not.
			canAfford.evaluationRequirement = EvaluationRequirement.One;
			// Resetting brings gold to 0, which the next check expects before moving to "Empty".
			Scene.Child<ResetCurrencyAction>(shop, "Reset");
			GoldIs(shop, 0, "Empty");

			// Earn: 10 - 4 = 6; Rich: spending 50 is refused, so the sword alone is affordable.
			StandIn.RunFrames(6);

			Assert.Equal("Empty", purse.CurrentStateName);
			Assert.Equal(0, currency.GetAmount("gold"));
			// At 0 gold neither ware is affordable, so One fails.
			Assert.Equal(false, canAfford.Check(new CATContext(purse.gameObject), new System.Collections.Generic.List<GameObject>()).result);
			// The balance of 0 no longer equals 6.
			Assert.Equal(false, six.Check(new CATContext(purse.gameObject), new System.Collections.Generic.List<GameObject>()).result);
		}
	}
}
