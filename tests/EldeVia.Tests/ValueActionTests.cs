/*
 * Tests value actions run by a state: arithmetic, string, list, random, timer and color changes on
 * values held by a StateMachine's ValueHolder. Each test builds a machine whose initial state is
 * entered on the first stepped frame, which runs the state's child actions. Owner and
 * OwnerReference give the two ways an action names an owner-held value. Held reads a value back
 * through the holder in a context owned by the machine. Results are checked after frames pass,
 * after leaving the state, and, for bad settings, in the warnings logged and in the results of
 * Validate.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class ValueActionTests
	{
		static T Owner<T>(string referenceName) where T : CATValueBase, new()
		{
			return ValueTests.Named<T>(CATargetType.Owner, referenceName);
		}

		internal static ValueReference OwnerReference(string referenceName)
		{
			// Actions whose fields are ValueReference rather than a typed value, such as the list
			// and timer actions, are wired with this form.
			ValueReference reference = new ValueReference(CATargetType.Owner);
			reference.referenceName = referenceName;
			return reference;
		}

		internal static object Held(StateMachine machine, string name)
		{
			// The indexer throws nothing useful if the holder is missing, so each test adds a
			// ValueHolder before reading.
			return machine.GetComponent<ValueHolder>()[name].GetGenericValue(new CATContext(machine.gameObject));
		}

		[Fact]
		public void AShopStateModifiesListsRandomsAndTimesItsValuesAndRevertsOnLeaving()
		{
			Scene.Start();
			StateMachine shop = ValueTests.Machine("Shop", "Open");
			Scene.Child<IntegerValueComponent>(shop.gameObject, "gold").value = 5;
			Scene.Child<FloatValueComponent>(shop.gameObject, "rate").value = 2f;
			Scene.Child<StringValueComponent>(shop.gameObject, "greeting").value = "Hi";
			Scene.Child<StringListValueComponent>(shop.gameObject, "bag").value = new List<string> { "rope", "apple" };
			Scene.Child<IntegerListValueComponent>(shop.gameObject, "scores").value = new List<int> { 3, 9, 1 };
			// The clock is only created here; StartTimerAction sets its starting time.
			Scene.Child<TimerValue>(shop.gameObject, "clock");
			Scene.Child<ColorValueComponent>(shop.gameObject, "sign").value = new Color(1f, 1f, 1f, 0.5f);
			// The holder is added after the value components so it can find them under the
			// machine.
			shop.gameObject.AddComponent<ValueHolder>();
			State open = Scene.Child<State>(shop.gameObject, "Open");
			Scene.Child<State>(shop.gameObject, "Closed");

			ModifyIntegerValueAction bonus = Scene.Child<ModifyIntegerValueAction>(open.gameObject, "Bonus");
			bonus.sourceValue = Owner<IntegerValue>("gold");
			// With revertOnStop set, gold becomes 5 × 3 = 15 while Open is active and goes back to
			// 5 when the state is left.
			bonus.operation = Operator.Multiply;
			bonus.modificationAmount = new IntegerValue(3);
			bonus.targetValue = Owner<IntegerValue>("gold");
			bonus.revertOnStop = true;
			ModifyFloatValueAction rate = Scene.Child<ModifyFloatValueAction>(open.gameObject, "Rate");
			rate.sourceValue = Owner<FloatValue>("rate");
			// 2 raised to 0.5 gives about 1.4142, checked to four places below.
			rate.operation = Operator.Exponent;
			rate.modificationAmount = new FloatValue(0.5f);
			rate.targetValue = Owner<FloatValue>("rate");
			ModifyStringValueAction greet = Scene.Child<ModifyStringValueAction>(open.gameObject, "Greet");
			greet.sourceValue = Owner<StringValue>("greeting");
			// Append turns "Hi" into "Hi there"; with no revertOnStop the greeting keeps this
			// after leaving.
			greet.operation = StringOperation.Append;
			greet.modification = new StringValue(" there");
			greet.targetValue = Owner<StringValue>("greeting");
			AddToStringListAction add = Scene.Child<AddToStringListAction>(open.gameObject, "Add");
			add.value = new StringValue("key");
			add.valueList = Owner<StringListValue>("bag");
			RemoveFromStringListAction remove = Scene.Child<RemoveFromStringListAction>(open.gameObject, "Remove");
			remove.value = new StringValue("rope");
			remove.valueList = Owner<StringListValue>("bag");
			// The expected results need these list actions to run in the order they were added:
			// the bag {rope, apple} gains key, loses rope, becomes {apple, key}, so index 1 picks
			// key and the length is 2.
			GetStringAtIndexAction pick = Scene.Child<GetStringAtIndexAction>(open.gameObject, "Pick");
			pick.valueList = Owner<StringListValue>("bag");
			pick.index = new IntegerValue(1);
			pick.value = Owner<StringValue>("picked");
			GetListLengthAction length = Scene.Child<GetListLengthAction>(open.gameObject, "Length");
			length.targetList = OwnerReference("bag");
			length.storeIn = OwnerReference("bagSize");
			SortListValueAction sort = Scene.Child<SortListValueAction>(open.gameObject, "Sort");
			sort.sourceList = OwnerReference("scores");
			// The sorted copy goes to sorted as {9, 3, 1}, and scores is expected to stay {3, 9,
			// 1}.
			sort.direction = SortDirection.descending;
			sort.targetList = OwnerReference("sorted");
			FilterListValueAction filter = Scene.Child<FilterListValueAction>(open.gameObject, "Filter");
			filter.sourceList = OwnerReference("scores");
			filter.targetList = OwnerReference("big");
			filter.evaluationRequirement = EvaluationRequirement.All;
			IntegerValueCondition big = Scene.Child<IntegerValueCondition>(filter.gameObject, "Big");
			// The condition reads each list item as the local value named value; with the All
			// requirement, items above 2 pass, so {3, 9, 1} filters to {3, 9}.
			big.targetValue = ValueTests.Named<IntegerValue>(CATargetType.Local, "value");
			big.comparisonType = ComparisonType.GreaterThan;
			big.comparisonValue = new IntegerValue(2);
			// Seeding with 7 lets the assertion reseed with 7 and draw the same first number; with
			// minValue unset the range is 0 to 1000.
			Scene.Child<SetRandomSeedAction>(open.gameObject, "Seed").seed = new IntegerValue(7);
			SetRandomIntAction roll = Scene.Child<SetRandomIntAction>(open.gameObject, "Roll");
			roll.targetValue = Owner<IntegerValue>("roll");
			roll.maxValue = new IntegerValue(1000);
			// the clock is started reset to ten seconds
			StartTimerAction time = Scene.Child<StartTimerAction>(open.gameObject, "Time");
			time.timer = OwnerReference("clock");
			time.reset.value = true;
			// Reset to 10 s and run for 2 s, the clock should read about 12.
			time.startingTime.value = 10f;
			// the sign fades by 30 percent, and a lit copy of it is made 50 percent more opaque
			ModifyColorValueAction fade = Scene.Child<ModifyColorValueAction>(open.gameObject, "Fade");
			fade.sourceValue = Owner<ColorValue>("sign");
			fade.operation = ColorOperator.Transparent;
			// The sign's alpha 0.5 loses 30 points to become 0.2; Light then reads the faded sign,
			// so lit's alpha is 0.2 + 0.5 = 0.7.
			fade.modificationPercentage = new FloatValue(30f);
			fade.targetValue = Owner<ColorValue>("sign");
			ModifyColorValueAction light = Scene.Child<ModifyColorValueAction>(open.gameObject, "Light");
			light.sourceValue = Owner<ColorValue>("sign");
			light.operation = ColorOperator.Opaque;
			light.modificationPercentage = new FloatValue(50f);
			light.targetValue = Owner<ColorValue>("lit");

			// The first step enters Open and runs its actions; the two seconds after it advance
			// the clock.
			StandIn.Step();
			StandIn.RunSeconds(2f);

			Assert.Equal(15, Held(shop, "gold"));
			Assert.Equal(1.4142f, (float)Held(shop, "rate"), 4);
			Assert.Equal("Hi there", Held(shop, "greeting"));
			Assert.Equal(new List<string> { "apple", "key" }, Held(shop, "bag"));
			Assert.Equal("key", Held(shop, "picked"));
			Assert.Equal(2, Held(shop, "bagSize"));
			Assert.Equal(new List<int> { 9, 3, 1 }, Held(shop, "sorted"));
			Assert.Equal(new List<int> { 3, 9 }, Held(shop, "big"));
			Assert.Equal(new List<int> { 3, 9, 1 }, Held(shop, "scores"));
			Random.InitState(7);
			Assert.Equal(Random.Range(0, 1000), Held(shop, "roll"));
			Assert.InRange((float)Held(shop, "clock"), 11.95f, 12.05f);
			Assert.Equal(0.2f, ((Color)Held(shop, "sign")).a, 4);
			Assert.Equal(0.7f, ((Color)Held(shop, "lit")).a, 4);

			// Leaving Open stops its actions, so only those with revertOnStop, here Bonus, undo
			// their change.
			shop.ChangeState("Closed", new CATContext(shop.gameObject));

			Assert.Equal(5, Held(shop, "gold"));
			Assert.Equal("Hi there", Held(shop, "greeting"));
		}

		[Fact]
		public void ATimerCountsFromItsStartUntilItsEndOrAStop()
		{
			Scene.Start();
			StateMachine race = ValueTests.Machine("Race", "Running");
			TimerValue lap = Scene.Child<TimerValue>(race.gameObject, "lap");
			lap.startImmediately = true;
			// Lap and sprint end at 3 s; total has no end and counts up from 1 s.
			lap.endValue = new FloatValue(3f);
			TimerValue sprint = Scene.Child<TimerValue>(race.gameObject, "sprint");
			sprint.startImmediately = true;
			sprint.endValue = new FloatValue(3f);
			// the total counts on from a second, as its updates tell and as it reads once stopped
			TimerValue total = Scene.Child<TimerValue>(race.gameObject, "total");
			total.startImmediately = true;
			total.startValue = new FloatValue(1f);
			// With an update frequency of 1, total reports to its holder's subscribers once a
			// second; the first report, about 1 + 1 = 2, is checked below.
			total.updateFrequency = new FloatValue(1f);
			List<float> told = new List<float>();
			race.gameObject.AddComponent<ValueHolder>().Subscribe("total", e => told.Add((float)e.data));
			Scene.Child<State>(race.gameObject, "Running");
			State finished = Scene.Child<State>(race.gameObject, "Finished");
			Scene.Child<StopTimerAction>(finished.gameObject, "Halt").timer = OwnerReference("total");

			StandIn.Step();
			StandIn.RunSeconds(2f);
			Assert.InRange((float)Held(race, "lap"), 1.95f, 2.05f);
			// the sprint clock is set back to half a second: it still stops when it reaches its end
			sprint.SetValue(new CATContext(race.gameObject), 0.5f);
			StandIn.RunSeconds(2f);
			// At 4 s lap has stopped at its end of 3, while total reads 1 + 4 = 5.
			Assert.InRange((float)Held(race, "lap"), 2.95f, 3.05f);
			Assert.InRange((float)Held(race, "total"), 4.95f, 5.05f);
			Assert.InRange(told[0], 1.95f, 2.05f);

			race.ChangeState("Finished", new CATContext(race.gameObject));
			// StopTimerAction in Finished halts total, so it still reads about 5 a second later.
			StandIn.RunSeconds(1f);
			Assert.InRange((float)Held(race, "total"), 4.95f, 5.05f);
			Assert.InRange((float)Held(race, "sprint"), 2.95f, 3.05f);
		}

		[Fact]
		public void ListAndRandomActionsReportBadSettings()
		{
			Scene.Start();
			StateMachine shop = ValueTests.Machine("Shop", "Open");
			Scene.Child<StringListValueComponent>(shop.gameObject, "bag").value = new List<string> { "rope", "apple" };
			Scene.Child<StringValueComponent>(shop.gameObject, "picked").value = "none";
			shop.gameObject.AddComponent<ValueHolder>();
			State open = Scene.Child<State>(shop.gameObject, "Open");
			GetStringAtIndexAction pick = Scene.Child<GetStringAtIndexAction>(open.gameObject, "Pick");
			pick.valueList = Owner<StringListValue>("bag");
			// Index 2 is past the end of a two-item list, so picked keeps "none" and a warning is
			// logged instead.
			pick.index = new IntegerValue(2);
			pick.value = Owner<StringValue>("picked");
			SetRandomIntAction roll = Scene.Child<SetRandomIntAction>(open.gameObject, "Roll");
			roll.targetValue = Owner<IntegerValue>("roll");
			roll.minValue = new IntegerValue(4);
			// The maximum is excluded, so a range of 4 to 5 can only give 4; Validate warns about
			// this, and an equal maximum is reported as an error.
			roll.maxValue = new IntegerValue(5);
			List<string> warnings = new List<string>();
			System.Action<string, string, LogType> onLog = (message, trace, type) => { if (type == LogType.Warning) warnings.Add(message); };
			Debug.logged += onLog;
			try
			{
				StandIn.Step();
			}
			finally
			{
				// The handler is removed in finally so later tests do not collect warnings through
				// it.
				Debug.logged -= onLog;
			}

			Assert.Equal("none", Held(shop, "picked"));
			Assert.Contains("Index 2 is outside the list.", warnings);
			Assert.Equal(4, Held(shop, "roll"));
			Assert.Contains(roll.Validate(), r => r.name == "maxValue" && r.message.StartsWith("This will generate the number 4 "));
			roll.maxValue.value = 4;
			Assert.Contains(roll.Validate(), r => r.name == "maxValue" && r.type == ValidationResultType.Error);
		}
	}
}
