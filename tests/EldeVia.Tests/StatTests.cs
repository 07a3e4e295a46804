/*
 * Checks RPG stats on a hero GameObject whose children are its stats; its ValueHolder resolves
 * each stat by name. Modifiers are added as StatModifier children under an apply action. The tests
 * follow their effect through a base stat, a derived stat and a bound UI text, then take the
 * modifiers off again. Fuel stats are checked for staying between zero and their maximum, and for
 * the fill bar and text that show them. A last test reads the maximum from another stat while the
 * refill action runs on a different GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using EldeVia.RPG.Stats;
using EldeVia.RPG.Progression;
using Xunit;

namespace EldeVia.Tests
{
	public class StatTests
	{
		internal static FloatOperation Operation(Operator op, float by)
		{
			return new FloatOperation { op = op, modifier = new FloatValue(by) };
		}

		internal static StatModifier Modifier(GameObject parent, string name, Operator op, float by)
		{
			StatModifier modifier = Scene.Child<StatModifier>(parent, name);
			// Each modifier made here carries exactly one operation.
			modifier.operations.Add(Operation(op, by));
			return modifier;
		}

		static float Value(ValueHolder holder, string stat)
		{
			// Reads a stat through the holder's name index, evaluated in the holder's own context,
			// and unboxes the result. This throws if the stat yields anything but a float.
			return (float)holder[stat].GetGenericValue(new CATContext(holder.gameObject));
		}

		/// <summary>A hero with Strength 10, Damage (twice the Strength) and Mana 50 of 100.</summary>
		static ValueHolder Hero()
		{
			GameObject hero = new GameObject("Hero");
			Scene.Child<BaseStat>(hero, "Strength").value = new FloatValue(10f);
			DerivedStat damage = Scene.Child<DerivedStat>(hero, "Damage");
			// Damage reads Strength on its own owner, so it follows every change to Strength: 10 ×
			// 2 = 20.
			damage.baseStat = ValueTests.Named<FloatValue>(CATargetType.Owner, "Strength");
			damage.operations.Add(Operation(Operator.Multiply, 2f));
			FuelStat mana = Scene.Child<FuelStat>(hero, "Mana");
			mana.value = 50f;
			mana.maxValue = new FloatValue(100f);
			return hero.AddComponent<ValueHolder>();
		}

		[Fact]
		public void ModifiersChangeAStatAndWhatFollowsItUntilTheyAreTakenOff()
		{
			Scene.Start(typeof(NameService));
			ValueHolder hero = Hero();
			Text label = new GameObject("Strength text").AddComponent<Text>();
			UIFloatTextDataBind text = label.gameObject.AddComponent<UIFloatTextDataBind>();
			text.value = ValueTests.Named<FloatValue>(CATargetType.Named, "Strength");
			// The label reads Strength from the GameObject named Hero, not from its own owner.
			text.value.referenceTarget.named = "Hero";
			StandIn.RunFrames(2);
			Assert.Equal(20f, Value(hero, "Damage"));

			ApplyStatModifierAction blessing = new GameObject("Blessing").AddComponent<ApplyStatModifierAction>();
			blessing.target = new CATarget(CATargetType.Owner);
			blessing.stat.value = "Strength";
			blessing.revertOnStop = true;
			Modifier(blessing.gameObject, "Might", Operator.Add, 5f);
			// The operations apply in child order: (10 + 5) × 2 = 30, and Damage follows at 60.
			// Multiplying first would give 25.
			Modifier(blessing.gameObject, "Focus", Operator.Multiply, 2f);
			blessing.Run(new CATContext(hero.gameObject));
			Assert.Equal(30f, Value(hero, "Strength"));
			Assert.Equal(60f, Value(hero, "Damage"));

			RemoveStatModifierAction dispel = new GameObject("Dispel").AddComponent<RemoveStatModifierAction>();
			dispel.target = new CATarget(CATargetType.Owner);
			dispel.stat.value = "Strength";
			// Only the modifier named Focus is removed, so Might stays on: 10 + 5 = 15.
			dispel.modifier.value = "Focus";
			dispel.Run(new CATContext(hero.gameObject));
			// A frame is stepped before the checks, and the bound label then shows 15.
			StandIn.Step();
			Assert.Equal(15f, Value(hero, "Strength"));
			Assert.Equal("15", label.text);

			// Stopping the blessing takes off what it still applied, because revertOnStop is on,
			// so Strength and Damage return to 10 and 20.
			blessing.Stop();
			StandIn.Step();
			Assert.Equal(10f, Value(hero, "Strength"));
			Assert.Equal(20f, Value(hero, "Damage"));
		}

		[Fact]
		public void FuelStaysWithinItsRangeAndTheBarsShowIt()
		{
			Scene.Start(typeof(NameService));
			ValueHolder hero = Hero();
			Image bar = new GameObject("Mana bar").AddComponent<Image>();
			UIFuelBarDataBind fill = bar.gameObject.AddComponent<UIFuelBarDataBind>();
			// The bar and the text share one reference to Mana on the GameObject named Hero.
			fill.fuel = new ValueReference(CATargetType.Named) { referenceName = "Mana" };
			fill.fuel.target.named = "Hero";
			Text label = new GameObject("Mana text").AddComponent<Text>();
			UIFuelTextDataBind text = label.gameObject.AddComponent<UIFuelTextDataBind>();
			text.fuel = fill.fuel;
			text.showMax.value = true;
			StandIn.RunFrames(2);
			// 50 of 100 fills half the bar.
			Assert.Equal(0.5f, bar.fillAmount);
			Assert.Equal("50 / 100", label.text);

			ModifyFuelAction drain = new GameObject("Drain").AddComponent<ModifyFuelAction>();
			drain.target = new CATarget(CATargetType.Owner);
			drain.fuel.value = "Mana";
			// Taking 80 from 50 would give -30, but fuel is held at 0 and the bar empties.
			drain.amount.value = -80f;
			drain.Run(new CATContext(hero.gameObject));
			Assert.Equal(0f, Value(hero, "Mana"));
			Assert.Equal(0f, bar.fillAmount);
			Assert.Equal("0 / 100", label.text);
			// Adding 250 to 0 would overshoot, so fuel stops at the maximum of 100 and the bar is
			// full.
			drain.amount.value = 250f;
			drain.Run(new CATContext(hero.gameObject));
			Assert.Equal(100f, Value(hero, "Mana"));
			Assert.Equal(1f, bar.fillAmount);
		}

		[Fact]
		public void APriestRefillsAnotherCharactersFuelUpToThatCharactersMaximum()
		{
			Scene.Start(typeof(NameService));
			GameObject paladin = new GameObject("Paladin");
			Scene.Child<BaseStat>(paladin, "MaxFaith").value = new FloatValue(100f);
			FuelStat faith = Scene.Child<FuelStat>(paladin, "Faith");
			faith.value = 50f;
			// The maximum comes from the paladin's own MaxFaith stat, read as a named value on its
			// owner.
			faith.maxValue = ValueTests.Named<FloatValue>(CATargetType.Owner, "MaxFaith");
			ValueHolder holder = paladin.AddComponent<ValueHolder>();
			GameObject priest = new GameObject("Priest");
			ModifyFuelAction bless = priest.AddComponent<ModifyFuelAction>();
			// The action sits on the priest but targets the paladin by name.
			bless.target = new CATarget(CATargetType.Named, "Paladin");
			bless.fuel.value = "Faith";
			bless.amount.value = 20f;
			StandIn.Step();
			// Run in the priest's context. 50 + 20 = 70 stays under MaxFaith's 100, so no clamping
			// applies.
			bless.Run(new CATContext(priest));
			Assert.Equal(70f, Value(holder, "Faith"));
		}
	}
}
