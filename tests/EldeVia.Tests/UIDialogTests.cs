/*
 * Checks the dialog action, the confirmation condition and the screen fade. Dialog builds a prefab
 * whose child paths are the parts the dialogs fill in. Each dialog test runs its action or check,
 * steps a frame and reads the shown clone by the "(Clone)" name Unity gives it. A click on a
 * button closes the clone, ends the action and, for the confirmation, resolves its Deferred. The
 * fade test follows alpha along a linear curve, first on a given canvas group and then, with no
 * target, on a full-screen overlay named FADECANVAS.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EldeVia.CAT;
using Xunit;

namespace EldeVia.Tests
{
	public class UIDialogTests
	{
		/// <summary>A dialog prefab with a title, a message, a Yes button at (100, 100) and a No button at (300, 100).</summary>
		static GameObject Dialog()
		{
			GameObject dialog = new GameObject("Dialog", typeof(RectTransform));
			Scene.Child<Text>(dialog, "TitleText");
			Scene.Child<Text>(dialog, "MessageText");
			foreach (string name in new[] { "ConfirmationButton", "CancelButton" })
			{
				// The cancel button sits at (300, 100) and the confirmation button at (100, 100),
				// matching the click positions the tests use.
				Button button = UIConditionTriggerTests.Widget<Button>(name, name == "CancelButton" ? 300f : 100f, 100f);
				// Passing true keeps the world position that Widget set.
				button.transform.SetParent(dialog.transform, true);
				Scene.Child<Text>(button.gameObject, "Text");
			}
			Scene.Child<Image>(dialog, "Icon");
			StandIn.MakePrefab(dialog);
			return dialog;
		}

		static string Shown(string path)
		{
			// GameObject.Find returns only active objects, so this throws if no clone is shown or
			// the path is missing.
			return GameObject.Find("Dialog(Clone)").transform.Find(path).GetComponent<Text>().text;
		}

		[Fact]
		public void ANotificationShowsItsTextAndClosesOnItsButton()
		{
			UIScreenTests.StartUI();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			NotificationDialogAction notify = new GameObject("Notify").AddComponent<NotificationDialogAction>();
			notify.prefab = Dialog();
			notify.title.value = "Saved";
			notify.messagePrefix.value = "Slot ";
			// Prefix and body are joined with no separator: Slot and 2 give Slot 2.
			notify.messageBody.value = "2";
			notify.Run(new CATContext(notify.gameObject));
			StandIn.Step();

			Assert.Equal("Saved", Shown("TitleText"));
			Assert.Equal("Slot 2", Shown("MessageText"));
			// No button text was set, so the confirmation button shows the default Ok.
			Assert.Equal("Ok", Shown("ConfirmationButton/Text"));
			// No icon was given, so the Icon child is hidden.
			Assert.False(GameObject.Find("Dialog(Clone)").transform.Find("Icon").gameObject.activeSelf);
			// The action keeps running while the dialog is open.
			Assert.True(notify.IsRunning);

			UIConditionTriggerTests.Click(100f, 100f);
			Assert.Null(GameObject.Find("Dialog(Clone)"));
			Assert.False(notify.IsRunning);
		}

		[Fact]
		public void AConfirmationResolvesTrueOnYesAndFalseOnNo()
		{
			UIScreenTests.StartUI();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			ConfirmationDialogCondition confirm = new GameObject("Confirm").AddComponent<ConfirmationDialogCondition>();
			confirm.prefab = Dialog();
			confirm.messageBody.value = "Quit?";
			List<object> answers = new List<object>();
			foreach (float x in new[] { 100f, 300f })
			{
				// The same condition is checked twice: once answered Yes at x = 100 and once No at
				// x = 300. Each check shows a new clone.
				Deferred asked = confirm.Check(new CATContext(confirm.gameObject), new List<GameObject>());
				// The callback records the result and passes it on unchanged.
				asked.AddCallback((result, args) => { answers.Add(result); return result; });
				StandIn.Step();
				Assert.Equal("Quit?", Shown("MessageText"));
				Assert.Equal("Cancel", Shown("CancelButton/Text"));
				UIConditionTriggerTests.Click(x, 100f);
				Assert.Null(GameObject.Find("Dialog(Clone)"));
			}
			Assert.Equal(new object[] { true, false }, answers);
		}

		[Fact]
		public void FadeScreenFadesACanvasGroupOverTimeOrTheWholeScreen()
		{
			UIScreenTests.StartUI();
			CanvasGroup window = new GameObject("Window", typeof(RectTransform)).AddComponent<CanvasGroup>();
			FadeScreenAction fade = Scene.Child<FadeScreenAction>(window.gameObject, "Fade");
			fade.canvasGroup = new CATarget(CATargetType.Owner);
			// Out raises the window's alpha from about 0 to 1, as the assertions show.
			fade.fadeType = FadeType.Out;
			fade.fadeDuration.value = 1f;
			fade.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			fade.Run(new CATContext(window.gameObject));
			// The first alpha is applied within Run, before any time passes.
			Assert.InRange(window.alpha, 0f, 0.1f);
			StandIn.RunSeconds(0.5f);
			// On the linear curve, 0.5 s of the 1 s fade gives alpha near 0.5.
			Assert.InRange(window.alpha, 0.4f, 0.6f);
			StandIn.RunSeconds(0.6f);
			Assert.Equal(1f, window.alpha);
			Assert.False(fade.IsRunning);

			// the whole screen: an overlay canvas that goes away once faded in
			fade.canvasGroup = new CATarget(CATargetType.None);
			fade.fadeType = FadeType.In;
			fade.Run(new CATContext(window.gameObject));
			// The overlay is found right after Run, so it exists as soon as the fade starts.
			CanvasGroup overlay = GameObject.Find("FADECANVAS").GetComponent<CanvasGroup>();
			StandIn.RunSeconds(0.5f);
			Assert.InRange(overlay.alpha, 0.4f, 0.6f);
			StandIn.RunSeconds(0.6f);
			// After 1.1 s the fade has ended and the overlay has been removed.
			Assert.Null(GameObject.Find("FADECANVAS"));
		}
	}
}
