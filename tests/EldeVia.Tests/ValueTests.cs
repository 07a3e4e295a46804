/*
 * Tests how CAT values resolve and write through literals, globals, locals and values held by a
 * ValueHolder, converting between types as they go. It covers int and string, a float list read as
 * a float, 2D and 3D vectors, localized text, and held values backed by containers, by components
 * with operations and by reference components. Machine and Named are shared helpers that other
 * test classes also use to build a state machine and a value that refers to a named value.
 */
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
			// The state is chosen by name; a State child with that name must exist when the first
			// frame is stepped.
			machine.InitialState.value = initial;
			return machine;
		}

		internal static T Named<T>(CATargetType type, string referenceName) where T : CATValueBase, new()
		{
			T value = new T();
			value.referenceTarget.type = type;
			// referenceName is set by field name through reflection, so every T used needs a
			// public field with that name.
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
			// The global holds the string "42", which count reads as the integer 42.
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
			// Read as one float, the held list {2.5, 4} gives its first item, 2.5.
			speed.newValue = Named<FloatValue>(CATargetType.Owner, "speeds");
			SetFloatValueAction height = Scene.Child<SetFloatValueAction>(idle.gameObject, "Height");
			// Neither speed nor height exists in the holder before the step; the assertions expect
			// writing them to add them.
			height.value = Named<FloatValue>(CATargetType.Owner, "height");
			height.newValue = new FloatValue(1.75f);

			StandIn.Step();

			// A context with no owner is enough to read a global value.
			Assert.Equal("5", ((ICATValue<string>)ValueHolder.Globals["title_V1"]).GetValue(new CATContext()));
			Assert.Equal(new object[] { "5" }, globalEvents);
			Assert.Equal(42, holder["gold"].GetGenericValue(new CATContext(hero.gameObject)));
			// The gold subscription sees one event carrying the new value, 42.
			Assert.Equal(new object[] { 42 }, goldEvents);
			Assert.Equal(2.5f, holder["speed"].GetGenericValue(new CATContext(hero.gameObject)));
			Assert.Equal(1.75f, holder["height"].GetGenericValue(new CATContext(hero.gameObject)));
		}

		[Fact]
		public void TwoAndThreeComponentVectorsReadAndWriteEachOthersHeldValues()
		{
			Scene.Start();
			StateMachine hero = Machine("Hero", "Idle");
			Scene.Child<Vector2ValueComponent>(hero.gameObject, "aim").value = new Vector2(1f, 2f);
			Scene.Child<Vector3ValueComponent>(hero.gameObject, "spot").value = new Vector3(0f, 0f, 5f);
			ValueHolder holder = hero.gameObject.AddComponent<ValueHolder>();
			State idle = Scene.Child<State>(hero.gameObject, "Idle");
			// the held 2D aim read as a 3D value, and a 2D point written into the held 3D spot
			SetVector3ValueAction look = Scene.Child<SetVector3ValueAction>(idle.gameObject, "Look");
			look.value = Named<Vector3Value>(CATargetType.Owner, "look");
			look.newValue = Named<Vector3Value>(CATargetType.Owner, "aim");
			SetVector2ValueAction mark = Scene.Child<SetVector2ValueAction>(idle.gameObject, "Mark");
			mark.value = Named<Vector2Value>(CATargetType.Owner, "spot");
			// Written into the 3D spot, the point (3, 4) replaces z as well, giving (3, 4, 0)
			// rather than keeping the old z of 5.
			mark.newValue = new Vector2Value(new Vector2(3f, 4f));

			StandIn.Step();

			CATContext context = new CATContext(hero.gameObject);
			Assert.Equal(new Vector3(1f, 2f, 0f), holder["look"].GetGenericValue(context));
			Assert.Equal(new Vector3(3f, 4f, 0f), holder["spot"].GetGenericValue(context));
		}

		static string LocalizedSign(string text)
		{
			// Builds a machine whose single state writes a LocalizedValue into the held value
			// text, steps one frame and returns what was stored.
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
			// With no localization service running, the localized value yields its own text.
			StandIn.Reset();
			Assert.Equal("welcome", LocalizedSign("welcome"));

			Conductor conductor = Scene.NewConductor();
			LocalizationService localization = Scene.AddService<LocalizationService>(conductor);
			Locale french = ScriptableObject.CreateInstance<Locale>();
			french.strings.Add(new LocalizationPair { locID = "welcome", locString = "bienvenue" });
			localization.locales.Add(new LocalePair { localeID = "fr", locale = french });
			localization.defaultLocale = "fr";
			// RunUntil reports whether the conductor started within its limit of 10; the test only
			// proceeds once the French locale is available.
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));

			Assert.Equal("bienvenue", LocalizedSign("welcome"));
		}

		[Fact]
		public void HeldValuesComeFromTheListedContainersAndComponentsWithTheirOperationsAndReferences()
		{
			Scene.Start();
			GameObject hero = new GameObject("Hero");
			FloatValueComponent armor = Scene.Child<FloatValueComponent>(hero, "armor");
			armor.value = 4f;
			// Armor's operations apply in list order when it is read: (4 + 2) × 3 = 18.
			armor.operations.Add(new FloatOperation { op = Operator.Add, modifier = new FloatValue(2f) });
			armor.operations.Add(new FloatOperation { op = Operator.Multiply, modifier = new FloatValue(3f) });
			IntegerValueReferenceComponent level = Scene.Child<IntegerValueReferenceComponent>(hero, "level");
			// Level holds no number of its own; it forwards reads and writes to the global
			// level_V3.
			level.value = new CATValue<int>(CATargetType.Global);
			level.value.referenceName = "level_V3";
			ValueHolder.Globals["level_V3"] = new IntegerValue(3);
			// the holder is set up before it wakes, as a designer's holder in a loaded scene;
			// a value listed in the inspector lands in its typed field, as Unity serializes it
			hero.SetActive(false);
			ValueHolder holder = hero.AddComponent<ValueHolder>();
			CATValueContainer mana = new CATValueContainer("mana", new CATValueBase());
			mana.IntegerValue = new IntegerValue(7);
			// The type string selects which typed field of the container is used, here
			// IntegerValue.
			mana.type = "IntegerValue";
			holder.values.Add(mana);
			hero.SetActive(true);
			List<string> events = new List<string>();
			holder.Subscribe("mana", e => events.Add("mana " + e.data));
			holder.Subscribe("armor", e => events.Add("armor " + e.data));
			holder.Subscribe("ValueChanged", e => events.Add("changed " + e.data));
			CATEventManager.SubscribeGlobal("level_V3", e => events.Add("level " + e.data));
			CATContext context = new CATContext(hero);

			Assert.Equal(7, Named<IntegerValue>(CATargetType.Owner, "mana").GetValue(context));
			Assert.Equal(18f, Named<FloatValue>(CATargetType.Owner, "armor").GetValue(context));
			Assert.Equal(3, Named<IntegerValue>(CATargetType.Owner, "level").GetValue(context));
			Named<IntegerValue>(CATargetType.Owner, "mana").SetValue(context, 5);
			// Writing 30 through the operations stores the inverse: 30 / 3 = 10, then 10 − 2 = 8.
			Named<FloatValue>(CATargetType.Owner, "armor").SetValue(context, 30f);
			Named<IntegerValue>(CATargetType.Owner, "level").SetValue(context, 4);

			Assert.Equal(5, mana.IntegerValue.value);
			Assert.Equal(8f, armor.value);
			Assert.Equal(4, ValueHolder.Globals["level_V3"].GetGenericValue(context));
			// A held value raises its own event and then ValueChanged with its name; the armor
			// event carries the stored 8, and level, which writes a global, raises only the global
			// event.
			Assert.Equal(new[] { "mana 5", "changed mana", "armor 8", "changed armor", "level 4" }, events);
			// A component's member of a type that the value cannot take leaves the value as it was.
			Vector3Value facing = Named<Vector3Value>(CATargetType.Owner, "<Transform>.rotation");
			facing.value = Vector3.up;
			Assert.Equal(Vector3.up, facing.GetValue(context));
		}
	}
}
