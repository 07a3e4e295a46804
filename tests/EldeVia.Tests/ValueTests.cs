using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Localization;
using Xunit;

namespace EldeVia.Tests
{
	public class ValueTests
	{
		/// <summary>A GameObject with a StateMachine that enters the state named initial on its first frame.</summary>
		internal static StateMachine Machine(string name, string initial)
		{
			StateMachine machine = new GameObject(name).AddComponent<StateMachine>();
			machine.InitialState.value = initial;
			return machine;
		}

		internal static T Named<T>(CATargetType type, string referenceName) where T : CATValueBase, new()
		{
			T value = new T();
			value.referenceTarget.type = type;
			typeof(T).GetField("referenceName").SetValue(value, referenceName);
			return value;
		}

		[Fact]
		public void ActionsReadAndWriteLiteralGlobalLocalAndHeldValuesWithCoercion()
		{
			Scene.Start();
			StateMachine hero = Machine("Hero", "Idle");
			Scene.Child<IntegerValueComponent>(hero.gameObject, "gold").value = 5;
			Scene.Child<FloatListValueComponent>(hero.gameObject, "speeds").value = new List<float> { 2.5f, 4f };
			// the holder finds the value components below it when it wakes, as in a loaded scene
			ValueHolder holder = hero.gameObject.AddComponent<ValueHolder>();
			ValueHolder.Globals["answer_V1"] = new StringValue("42");
			List<object> goldEvents = new List<object>();
			holder.Subscribe("gold", e => goldEvents.Add(e.data));
			List<object> globalEvents = new List<object>();
			CATEventManager.SubscribeGlobal("title_V1", e => globalEvents.Add(e.data));
			State idle = Scene.Child<State>(hero.gameObject, "Idle");

			// a global string from a held int, a local int from a global string, then the held int from the local
			SetStringValueAction title = Scene.Child<SetStringValueAction>(idle.gameObject, "Title");
			title.value = Named<StringValue>(CATargetType.Global, "title_V1");
			title.newValue = Named<StringValue>(CATargetType.Owner, "gold");
			SetIntegerValueAction count = Scene.Child<SetIntegerValueAction>(idle.gameObject, "Count");
			count.value = Named<IntegerValue>(CATargetType.Local, "count");
			count.newValue = Named<IntegerValue>(CATargetType.Global, "answer_V1");
			SetIntegerValueAction gold = Scene.Child<SetIntegerValueAction>(idle.gameObject, "Gold");
			gold.value = Named<IntegerValue>(CATargetType.Owner, "gold");
			gold.newValue = Named<IntegerValue>(CATargetType.Local, "count");
			// a float from the first item of a held list, and a literal
			SetFloatValueAction speed = Scene.Child<SetFloatValueAction>(idle.gameObject, "Speed");
			speed.value = Named<FloatValue>(CATargetType.Owner, "speed");
			speed.newValue = Named<FloatValue>(CATargetType.Owner, "speeds");
			SetFloatValueAction height = Scene.Child<SetFloatValueAction>(idle.gameObject, "Height");
			height.value = Named<FloatValue>(CATargetType.Owner, "height");
			height.newValue = new FloatValue(1.75f);

			StandIn.Step();

			Assert.Equal("5", ((ICATValue<string>)ValueHolder.Globals["title_V1"]).GetValue(new CATContext()));
			Assert.Equal(new object[] { "5" }, globalEvents);
			Assert.Equal(42, holder["gold"].GetGenericValue(new CATContext(hero.gameObject)));
			Assert.Equal(new object[] { 42 }, goldEvents);
			Assert.Equal(2.5f, holder["speed"].GetGenericValue(new CATContext(hero.gameObject)));
			Assert.Equal(1.75f, holder["height"].GetGenericValue(new CATContext(hero.gameObject)));
		}

		static string LocalizedSign(string text)
		{
			StateMachine sign = Machine("Sign", "Shown");
			sign.gameObject.AddComponent<ValueHolder>();
			State shown = Scene.Child<State>(sign.gameObject, "Shown");
			SetStringValueAction set = Scene.Child<SetStringValueAction>(shown.gameObject, "Text");
			set.value = Named<StringValue>(CATargetType.Owner, "text");
			set.newValue = new LocalizedValue(text);
			StandIn.Step();
			return (string)sign.GetComponent<ValueHolder>()["text"].GetGenericValue(new CATContext(sign.gameObject));
		}

		[Fact]
		public void ALocalizedValueReadsTheCurrentLocaleOrElseItsOwnText()
		{
			StandIn.Reset();
			Assert.Equal("welcome", LocalizedSign("welcome"));

			Conductor conductor = Scene.NewConductor();
			LocalizationService localization = Scene.AddService<LocalizationService>(conductor);
			Locale french = ScriptableObject.CreateInstance<Locale>();
			french.strings.Add(new LocalizationPair { locID = "welcome", locString = "bienvenue" });
			localization.locales.Add(new LocalePair { localeID = "fr", locale = french });
			localization.defaultLocale = "fr";
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));

			Assert.Equal("bienvenue", LocalizedSign("welcome"));
		}
	}
}
