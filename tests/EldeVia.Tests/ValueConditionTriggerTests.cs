/*
 * Tests that conditions compare held, literal, global and untyped values, and that triggers act
 * when a watched value changes. A conditional action runs once on entering the state: its other
 * children run when the condition holds, and the child named "Else" runs when it fails. A
 * triggered action does nothing on entry and acts only when its comparison's result flips, running
 * "Else" when the result turns false. Small SetStringValueAction children record which branch ran,
 * and the tests read those entries from the ValueHolder.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class ValueConditionTriggerTests
	{
		/// <summary>
		/// Writes a literal into the owner's held string named held, creating the entry if it is
		/// absent.
		/// </summary>
		static SetStringValueAction Set(GameObject parent, string name, string held, string value)
		{
			SetStringValueAction set = Scene.Child<SetStringValueAction>(parent, name);
			set.value = ValueTests.Named<StringValue>(CATargetType.Owner, held);
			set.newValue = new StringValue(value);
			return set;
		}

		[Fact]
		public void ConditionsCompareHeldValuesAndTriggersFireWhenTheyChange()
		{
			Scene.Start();
			StateMachine hero = ValueTests.Machine("Hero", "Alive");
			IntegerValueComponent hp = Scene.Child<IntegerValueComponent>(hero.gameObject, "hp");
			hp.value = 10;
			StringValueComponent title = Scene.Child<StringValueComponent>(hero.gameObject, "title");
			title.value = "squire";
			Scene.Child<FloatValueComponent>(hero.gameObject, "speed").value = 2.5f;
			ValueHolder holder = hero.gameObject.AddComponent<ValueHolder>();
			State alive = Scene.Child<State>(hero.gameObject, "Alive");

			// on entering: is the speed within 0.5 of 2.2, and is the title "Knight" whatever its case?
			ConditionalAction fast = Scene.Child<ConditionalAction>(alive.gameObject, "Fast");
			// |2.5 − 2.2| = 0.3 is within the range of 0.5, so InRange holds and pace becomes
			// "quick".
			FloatValueCondition speed = Scene.Child<FloatValueCondition>(fast.gameObject, "Speed");
			speed.targetValue = ValueTests.Named<FloatValue>(CATargetType.Owner, "speed");
			speed.comparisonType = ComparisonType.InRange;
			speed.comparisonValue = new FloatValue(2.2f);
			speed.range = new FloatValue(0.5f);
			Set(fast.gameObject, "Quick", "pace", "quick");
			ConditionalAction knight = Scene.Child<ConditionalAction>(alive.gameObject, "Knight");
			StringValueCondition isKnight = Scene.Child<StringValueCondition>(knight.gameObject, "IsKnight");
			isKnight.targetValue = ValueTests.Named<StringValue>(CATargetType.Owner, "title");
			isKnight.comparisonValue = new StringValue("Knight");
			// The title is "squire" on entering, so only the Else child runs and rank becomes "not
			// a knight".
			Set(knight.gameObject, "Dub", "rank", "knight");
			Set(knight.gameObject, "Else", "rank", "not a knight");

			// while listening: hp under 5 calls for help, back at 5 or more stands down
			TriggeredAction watch = Scene.Child<TriggeredAction>(alive.gameObject, "Watch");
			// With hp at 10 Low starts false, so entering runs neither branch and status stays
			// absent after the first step.
			IntegerValueTrigger low = Scene.Child<IntegerValueTrigger>(watch.gameObject, "Low");
			low.target = ValueTests.Named<IntegerValue>(CATargetType.Owner, "hp");
			low.comparisonType = ComparisonType.LessThan;
			low.comparison = new IntegerValue(5);
			Set(watch.gameObject, "Help", "status", "help");
			Set(watch.gameObject, "Else", "status", "calm");
			TriggeredAction promote = Scene.Child<TriggeredAction>(alive.gameObject, "Promote");
			StringValueTrigger promoted = Scene.Child<StringValueTrigger>(promote.gameObject, "Promoted");
			promoted.target = ValueTests.Named<StringValue>(CATargetType.Owner, "title");
			promoted.comparison = ComparisonType.Equal;
			promoted.compareTo = new StringValue("Knight");
			Set(promote.gameObject, "Hail", "rank", "hail the knight");

			StandIn.Step();
			CATContext context = new CATContext(hero.gameObject);
			Assert.Equal("quick", holder["pace"].GetGenericValue(context));
			Assert.Equal("not a knight", holder["rank"].GetGenericValue(context));
			Assert.False(holder.ContainsKey("status"));

			// 3 turns Low from false to true, so Help runs.
			hp.SetValue(context, 3);
			Assert.Equal("help", holder["status"].GetGenericValue(context));
			// 4 and then 2 keep Low true, so no branch runs and the hand-written "waiting"
			// survives. 7 turns it false, and Else writes "calm".
			hp.SetValue(context, 4);
			holder["status"].SetGenericValue(context, "waiting");
			hp.SetValue(context, 2);
			Assert.Equal("waiting", holder["status"].GetGenericValue(context));
			hp.SetValue(context, 7);
			Assert.Equal("calm", holder["status"].GetGenericValue(context));
			// Promoted turns true and overwrites the rank written on entering.
			title.SetValue(context, "Knight");
			Assert.Equal("hail the knight", holder["rank"].GetGenericValue(context));

			// Read untyped, the held hp equals the same number given by the designer.
			UntypedValueCondition sameHp = Scene.Child<UntypedValueCondition>(hero.gameObject, "Same hp");
			sameHp.target = ValueTests.Named<UntypedValue>(CATargetType.Owner, "hp");
			sameHp.comparison = ObjectComparisonType.Equal;
			sameHp.compareTo = new UntypedValue(7);
			// The held int 7 equals the untyped 7. The result is cast from object to bool.
			Assert.True((bool)sameHp.Check(context, new List<GameObject>()).result);
		}

		[Fact]
		public void AListLengthIsCountedAfterAnAddAndATriggerFollowsAGlobalValue()
		{
			Scene.Start();
			StateMachine camp = ValueTests.Machine("Camp", "Night");
			Scene.Child<StringListValueComponent>(camp.gameObject, "tents").value = new List<string> { "red" };
			ValueHolder holder = camp.gameObject.AddComponent<ValueHolder>();
			List<object> tentEvents = new List<object>();
			// The subscription sees every write to tents; Pitch causes exactly one, carrying the
			// whole new list.
			holder.Subscribe("tents", e => tentEvents.Add(e.data));
			State night = Scene.Child<State>(camp.gameObject, "Night");
			AddToStringListAction pitch = Scene.Child<AddToStringListAction>(night.gameObject, "Pitch");
			pitch.value = new StringValue("blue");
			pitch.valueList = ValueTests.Named<StringListValue>(CATargetType.Owner, "tents");
			ConditionalAction full = Scene.Child<ConditionalAction>(night.gameObject, "Full");
			// The list reaches length 2 only after Pitch, and Full runs later, so 2 ≥ 2 gives
			// "yes".
			StringListValueLengthCondition two = Scene.Child<StringListValueLengthCondition>(full.gameObject, "Two");
			two.targetValue.referenceName = "tents";
			two.comparisonType = ComparisonType.GreaterThanOrEqualTo;
			two.compareTo = new IntegerValue(2);
			Set(full.gameObject, "Crowded", "crowded", "yes");
			Set(full.gameObject, "Else", "crowded", "no");
			TriggeredAction watch = Scene.Child<TriggeredAction>(night.gameObject, "Watch");
			IntegerValueTrigger alarm = Scene.Child<IntegerValueTrigger>(watch.gameObject, "Alarm");
			// The trigger follows a global instead of a held value. Nothing here sets it before
			// the step, so alert stays absent until the global becomes 1 (> 0).
			alarm.target = ValueTests.Named<IntegerValue>(CATargetType.Global, "alarm_T2");
			alarm.comparisonType = ComparisonType.GreaterThan;
			alarm.comparison = new IntegerValue(0);
			Set(watch.gameObject, "Wake", "alert", "up");

			StandIn.Step();
			CATContext context = new CATContext(camp.gameObject);
			Assert.Single(tentEvents);
			Assert.Equal(new List<string> { "red", "blue" }, tentEvents[0]);
			Assert.Equal("yes", holder["crowded"].GetGenericValue(context));
			Assert.False(holder.ContainsKey("alert"));

			ValueTests.Named<IntegerValue>(CATargetType.Global, "alarm_T2").SetValue(context, 1);
			Assert.Equal("up", holder["alert"].GetGenericValue(context));
		}

		/// <summary>
		/// Both conditions compare 4, 5 and 6 against 5, adding an integer letter and then a float
		/// letter per value. GreaterThanOrEqualTo gives n, y, y and LessThanOrEqualTo gives y, y,
		/// n, so the threshold counts for both, and both types agree.
		/// </summary>
		[Fact]
		public void OrEqualToComparisonsHoldAtAndBeyondTheirThreshold()
		{
			Scene.Start();
			GameObject hero = new GameObject("Hero");
			IntegerValueCondition level = hero.AddComponent<IntegerValueCondition>();
			FloatValueCondition speed = hero.AddComponent<FloatValueCondition>();
			level.comparisonValue = new IntegerValue(5);
			speed.comparisonValue = new FloatValue(5f);
			string answers = "";
			foreach (ComparisonType type in new[] { ComparisonType.GreaterThanOrEqualTo, ComparisonType.LessThanOrEqualTo })
			{
				foreach (int value in new[] { 4, 5, 6 })
				{
					// The same two components are reused, so every field is set again each round.
					level.comparisonType = speed.comparisonType = type;
					level.targetValue = new IntegerValue(value);
					speed.targetValue = new FloatValue(value);
					answers += (InventoryTests.Check(level, hero) ? "y" : "n") + (InventoryTests.Check(speed, hero) ? "y" : "n") + " ";
				}
			}
			Assert.Equal("nn yy yy yy yy nn ", answers);
		}
	}
}
