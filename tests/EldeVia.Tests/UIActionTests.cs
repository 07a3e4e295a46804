/*
 * Checks that UI actions change Unity UI widgets and, when revertOnStop is set, put them back on
 * Stop. It also covers actions that switch a binding's context, copy text to the clipboard, focus
 * an input field and scroll a view. On runs each action as soon as it is built, so each assertion
 * sees its effect without a frame being stepped. StandIn advances frames only where an action
 * works over time.
 */
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Xunit;

namespace EldeVia.Tests
{
	public class UIActionTests
	{
		/// <summary>An action on the widget (its owner and target), run in the widget's context.</summary>
		static T On<T>(Component widget, System.Action<T> set) where T : CATAction
		{
			// The action lives under the widget's object and is named after its type.
			T action = Scene.Child<T>(widget.gameObject, typeof(T).Name);
			// The target is set by field name through reflection, so every action type passed in
			// needs a field called target; GetField returns null otherwise and SetValue then
			// throws.
			typeof(T).GetField("target").SetValue(action, new CATarget(CATargetType.Owner));
			set(action);
			// The context is owned by the widget, so the Owner target resolves to the widget
			// itself.
			action.Run(new CATContext(widget.gameObject));
			return action;
		}

		static T Widget<T>(string name) where T : Component
		{
			// The RectTransform is given at construction so the UI component is added to an object
			// that already has one.
			return new GameObject(name, typeof(RectTransform)).AddComponent<T>();
		}

		[Fact]
		public void SetActionsChangeTheirWidgetsAndRevertOnStop()
		{
			UIScreenTests.StartUI();
			Text text = Widget<Text>("Title");
			text.text = "Old";
			Image image = Widget<Image>("Icon");
			// Two distinct sprites let Assert.Same tell the restored sprite from the new one.
			Sprite old = image.sprite = new Sprite(), sword = new Sprite();
			Toggle toggle = Widget<Toggle>("Sound");
			Slider slider = Widget<Slider>("Volume");
			Scrollbar bar = Widget<Scrollbar>("Bar");
			Button button = Widget<Button>("Buy");

			CATAction[] actions =
			{
				On<SetUITextAction>(text, a => { a.prefix.value = "<"; a.body.value = "New"; a.postfix.value = ">"; a.revertOnStop = true; }),
				On<SetUITextAllignment>(text, a => { a.allignment = TextAnchor.MiddleCenter; a.revertOnStop = true; }),
				On<SetUIImageAction>(image, a => { a.spriteValue.value = sword; a.revertOnStop = true; }),
				On<SetUIToggleAction>(toggle, a => { a.boolValue.value = true; a.revertOnStop = true; }),
				On<SetUISliderPositionAction>(slider, a => { a.floatValue.value = 0.7f; a.revertOnStop = true; }),
				On<SetUISliderPositionAction>(bar, a => { a.floatValue.value = 0.3f; a.revertOnStop = true; }),
				On<SetInteractableAction>(button, a => { a.isInteractable.value = false; a.revertOnStop = true; }),
			};
			Assert.Equal("<New>", text.text);
			Assert.Equal(TextAnchor.MiddleCenter, text.alignment);
			Assert.Same(sword, image.sprite);
			Assert.True(toggle.isOn);
			Assert.Equal(0.7f, slider.value);
			Assert.Equal(0.3f, bar.value);
			Assert.False(button.interactable);

			foreach (CATAction action in actions)
				action.Stop();
			Assert.Equal("Old", text.text);
			// UpperLeft, false and 0 below are the values the widgets had before the actions ran,
			// which Stop must restore.
			Assert.Equal(TextAnchor.UpperLeft, text.alignment);
			Assert.Same(old, image.sprite);
			Assert.False(toggle.isOn);
			Assert.Equal(0f, slider.value);
			Assert.Equal(0f, bar.value);
			Assert.True(button.interactable);
		}

		[Fact]
		public void ContextClipboardFocusAndScrollActions()
		{
			UIScreenTests.StartUI();
			GameObject ada = new GameObject("Ada"), bo = new GameObject("Bo");
			foreach (GameObject hero in new[] { ada, bo })
			{
				Scene.Child<StringValueComponent>(hero, "name").value = hero.name;
				hero.AddComponent<ValueHolder>();
			}
			UITextDataBind label = Widget<UITextDataBind>("Label");
			label.bindTo = new CATarget(CATargetType.Owner);
			label.textValue = ValueTests.Named<LocalizedValue>(CATargetType.Owner, "name");
			label.SetContext(new CATContext(ada));
			// A frame is stepped so the binding has written its text before it is read.
			StandIn.Step();
			Assert.Equal("Ada", label.GetComponent<Text>().text);

			// Changing the context to the object named Bo updates the text at once, with no frame
			// stepped.
			On<SetUIContextAction>(label, a => a.newOwner = new CATarget(CATargetType.Named, "Bo"));
			Assert.Equal("Bo", label.GetComponent<Text>().text);

			CopyTextToClipboardAction copy = Scene.Child<CopyTextToClipboardAction>(ada, "Copy");
			copy.prefix.value = "Hi ";
			copy.text = ValueTests.Named<StringValue>(CATargetType.Owner, "name");
			// The prefix goes before the owner's name: "Hi " + "Ada" gives "Hi Ada".
			copy.Run(new CATContext(ada));
			Assert.Equal("Hi Ada", GUIUtility.systemCopyBuffer);

			InputField field = Widget<InputField>("Chat");
			FocusInputFieldAction focus = On<FocusInputFieldAction>(field, a => { a.focus.value = true; a.revertOnStop = true; });
			Assert.True(field.isFocused);
			focus.Stop();
			Assert.False(field.isFocused);

			ScrollRect scroll = Widget<ScrollRect>("Log");
			// A speed of -1 moves y down from the default top position of 1 on every frame, so y
			// is lower after 10 frames and lower still after 20.
			ModifyUIScrollRectPositionAction down = On<ModifyUIScrollRectPositionAction>(scroll, a => { a.scrollSpeed.value = -1f; a.revertOnStop = true; });
			StandIn.RunFrames(10);
			float y = scroll.normalizedPosition.y;
			Assert.True(y < 1f);
			StandIn.RunFrames(10);
			Assert.True(scroll.normalizedPosition.y < y);
			down.Stop();
			Assert.Equal(new Vector2(0f, 1f), scroll.normalizedPosition);

			// scrolled by hand, then run again: it goes back to where this run began
			scroll.normalizedPosition = new Vector2(0f, 0.3f);
			down.Run(new CATContext(scroll.gameObject));
			StandIn.RunFrames(10);
			down.Stop();
			Assert.Equal(new Vector2(0f, 0.3f), scroll.normalizedPosition);

			// over a second of its ramp it scrolls half way, whatever the frame rate
			StandIn.Step();
			scroll.normalizedPosition = new Vector2(0f, 1f);
			down.Run(new CATContext(scroll.gameObject));
			// Thirty frames of 1/30 s make one second; y starting at 1 is expected to land near
			// 0.5, within 0.45 to 0.55.
			StandIn.RunSeconds(1f, 1f / 30f);
			Assert.InRange(scroll.normalizedPosition.y, 0.45f, 0.55f);
		}
	}
}
