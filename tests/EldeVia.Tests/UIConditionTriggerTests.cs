/*
 * Checks the UI conditions and triggers against widgets. Each condition is added on a child of a
 * widget, pointed at its owner and checked once in the widget's context. The check's result is the
 * Deferred's value: a bool, or an Exception object when the widget type is missing. Triggers are
 * started with StartListening and record each firing in a list. They are driven by pointer presses
 * set through StandIn with an EventSystem present. Widget and Click are shared with the dialog
 * tests.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class UIConditionTriggerTests
	{
		/// <summary>The condition on the widget (its owner and target), checked in the widget's context.</summary>
		static object Check<T>(GameObject widget, System.Action<T> set) where T : CATCondition
		{
			T condition = Scene.Child<T>(widget, typeof(T).Name);
			// target is set by reflection because it is looked up on T by name.
			typeof(T).GetField("target").SetValue(condition, new CATarget(CATargetType.Owner));
			set(condition);
			// The result is returned as it stands, so a failed check shows up as an exception
			// value rather than being thrown.
			return condition.Check(new CATContext(widget), new List<GameObject>()).result;
		}

		/// <summary>A widget with an Image the pointer can hit: 100 x 100 pixels around (x, y).</summary>
		internal static T Widget<T>(string name, float x, float y) where T : Component
		{
			// A RectTransform and an Image give the pointer a graphic to hit. A new RectTransform
			// is 100 × 100 by default.
			GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
			// With the default centre pivot, the widget covers x - 50 to x + 50 and y - 50 to y +
			// 50.
			go.transform.position = new Vector3(x, y, 0f);
			return go.AddComponent<T>();
		}

		/// <summary>The player presses the left mouse button at (x, y) and releases it there.</summary>
		internal static void Click(float x, float y)
		{
			StandIn.SetMousePosition(new Vector3(x, y, 0f));
			StandIn.SetMouseButton(0, true);
			StandIn.Step();
			// Press and release fall on separate steps, so the button sees pointer down on one
			// frame and up on the next.
			StandIn.SetMouseButton(0, false);
			StandIn.Step();
		}

		[Fact]
		public void ToggleToggleGroupAndSliderConditionsReadTheirWidgetsAndFailWithoutThem()
		{
			UIScreenTests.StartUI();
			GameObject options = new GameObject("Options");
			ToggleGroup group = options.AddComponent<ToggleGroup>();
			Toggle easy = Scene.Child<Toggle>(options, "Easy"), hard = Scene.Child<Toggle>(options, "Hard");
			easy.group = group;
			hard.group = group;
			easy.isOn = true;
			// Both toggles are switched on in one group, and the group leaves only the last one
			// on, so Hard reads true and Easy false.
			hard.isOn = true;
			Slider slider = new GameObject("Volume").AddComponent<Slider>();
			slider.value = 0.5f;

			Assert.Equal(true, Check<UIToggleCondition>(hard.gameObject, c => c.value.value = true));
			Assert.Equal(false, Check<UIToggleCondition>(easy.gameObject, c => c.value.value = true));
			Assert.Equal(true, Check<UIToggleGroupCondition>(options, c => c.toggleName.value = "Hard"));
			Assert.Equal(false, Check<UIToggleGroupCondition>(options, c => c.toggleName.value = "Easy"));
			Assert.Equal(true, Check<UISliderCondition>(slider.gameObject, c => { c.comparison = ComparisonType.GreaterThan; c.compareValue.value = 0.4f; }));
			// 0.5 < 0.5 fails because the comparison is strict.
			Assert.Equal(false, Check<UISliderCondition>(slider.gameObject, c => { c.comparison = ComparisonType.LessThan; c.compareValue.value = 0.5f; }));
			// 0.5 passes whether the range means 0.6 ± 0.2 or 0.2 to 0.6, so this call does not
			// tell the two readings apart.
			Assert.Equal(true, Check<UISliderCondition>(slider.gameObject, c => { c.comparison = ComparisonType.InRange; c.compareValue.value = 0.6f; c.rangeValue.value = 0.2f; }));

			// Each condition checked on a GameObject without its widget type resolves to an
			// Exception rather than to false.
			Assert.IsType<System.Exception>(Check<UIToggleCondition>(options, c => { }));
			Assert.IsType<System.Exception>(Check<UIToggleGroupCondition>(slider.gameObject, c => { }));
			Assert.IsType<System.Exception>(Check<UISliderCondition>(options, c => { }));
		}

		[Fact]
		public void AButtonTriggerFiresOnAClickOrWhilePressedAndAnImageTriggerOnANewSprite()
		{
			UIScreenTests.StartUI();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			Button buy = Widget<Button>("Buy", 100f, 100f);
			Button fire = Widget<Button>("Fire", 300f, 100f);
			Image icon = new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>();
			List<string> fired = new List<string>();
			UIButtonTrigger onBuy = Scene.Child<UIButtonTrigger>(buy.gameObject, "On buy");
			onBuy.target = new CATarget(CATargetType.Owner);
			onBuy.StartListening(new CATContext(buy.gameObject), (t, state, targets) => fired.Add("buy " + state));
			UIButtonTrigger onFire = Scene.Child<UIButtonTrigger>(fire.gameObject, "On fire");
			onFire.target = new CATarget(CATargetType.Owner);
			onFire.fireWhilePressed.value = true;
			onFire.StartListening(new CATContext(fire.gameObject), (t, state, targets) => fired.Add("fire " + state));
			UIImageChangedTrigger onIcon = Scene.Child<UIImageChangedTrigger>(icon.gameObject, "On icon");
			onIcon.target = new CATarget(CATargetType.Owner);
			onIcon.StartListening(new CATContext(icon.gameObject), (t, state, targets) => fired.Add("icon " + targets[0].name));

			// (130, 80) lies inside Buy's square from 50 to 150, so Buy reports a click with state
			// True.
			Click(130f, 80f);
			Assert.Equal(new[] { "buy True" }, fired);
			// x = 200 falls between Buy (50 to 150) and Fire (250 to 350), so nothing fires.
			Click(200f, 100f);
			// A button that is not interactable ignores the click that follows.
			buy.interactable = false;
			Click(100f, 100f);
			Assert.Equal(new[] { "buy True" }, fired);
			// Fire holds fireWhilePressed, so it reports True on press and False on release
			// instead of a single click.
			Click(300f, 100f);
			Assert.Equal(new[] { "buy True", "fire True", "fire False" }, fired);

			icon.sprite = new Sprite();
			// The new sprite is noticed on the next step, and the trigger passes the Image's
			// GameObject as the first target.
			StandIn.Step();
			Assert.Equal(new[] { "buy True", "fire True", "fire False", "icon Icon" }, fired);
		}

		[Fact]
		public void ATriggeredActionRunsWhileAButtonIsPressedWhenItsTriggerHoldsFireWhilePressed()
		{
			UIScreenTests.StartUI();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			Widget<Button>("Fire", 300f, 100f);
			Text shots = new GameObject("Shots", typeof(RectTransform)).AddComponent<Text>();
			TriggeredAction whilePressed = new GameObject("While pressed").AddComponent<TriggeredAction>();
			UIButtonTrigger onFire = Scene.Child<UIButtonTrigger>(whilePressed.gameObject, "On fire");
			onFire.target = new CATarget(CATargetType.Named, "Fire");
			Scene.Child<BoolValueComponent>(onFire.gameObject, "hold").value = true;
			onFire.gameObject.AddComponent<ValueHolder>();
			// fireWhilePressed is not set directly: it reads a BoolValueComponent named hold
			// through a ValueHolder on the trigger's own GameObject.
			onFire.fireWhilePressed = ValueTests.Named<BoolValue>(CATargetType.Owner, "hold");
			SetUITextAction show = Scene.Child<SetUITextAction>(whilePressed.gameObject, "Show");
			show.target = new CATarget(CATargetType.Named, "Shots");
			show.body.value = "Firing";
			// revertOnStop empties the text again when the press ends, which the last assertion
			// checks.
			show.revertOnStop = true;
			// Run in the trigger's context, so the owner-relative hold value resolves on the
			// trigger's GameObject.
			whilePressed.Run(new CATContext(onFire.gameObject));

			StandIn.SetMousePosition(new Vector3(300f, 100f, 0f));
			StandIn.SetMouseButton(0, true);
			// Unlike Click, the button is held across a step so the text can be read while
			// pressed.
			StandIn.Step();
			Assert.Equal("Firing", shots.text);
			StandIn.SetMouseButton(0, false);
			StandIn.Step();
			Assert.Equal("", shots.text);
		}
	}
}
