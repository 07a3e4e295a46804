/*
 * Checks that UIService labels each supported resolution as width x height @ rate. It also checks
 * that the selected-resolution value starts on the last entry, and that a new choice is applied on
 * the next frame and stored by label in PlayerPrefs. Finally, it checks that the full-screen
 * actions switch to windowed mode and copy the current mode onto a Toggle.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.UI;
using Xunit;

namespace EldeVia.Tests
{
	public class UIResolutionTests
	{
		[Fact]
		public void TheChosenResolutionIsListedAppliedRememberedAndShownWithFullScreen()
		{
			// Two resolutions are supplied so that both the list order and the default choice can
			// be checked.
			UIService ui = UIScreenTests.StartUI(
				new Resolution { width = 800, height = 600, refreshRate = 60 },
				new Resolution { width = 1920, height = 1080, refreshRate = 60 });
			Assert.Equal(new[] { "800 x 600 @ 60Hz", "1920 x 1080 @ 60Hz" }, ui.SupportedResolutionsGO.Select(go => go.name));

			GameObject settings = new GameObject("Settings");
			SelectedResolutionValueComponent selected = Scene.Child<SelectedResolutionValueComponent>(settings, "resolution");
			settings.AddComponent<ValueHolder>();
			CATContext context = new CATContext(settings);
			// Before any choice is made, the value is the 1920 x 1080 entry, the last in the list.
			Assert.Same(ui.SupportedResolutionsGO[1], selected.GetValue(context));

			selected.SetValue(context, ui.SupportedResolutionsGO[0]);
			// The change is applied on the next frame, so a step comes before reading Screen.
			StandIn.Step();
			Assert.Equal(800, Screen.width);
			Assert.True(Screen.fullScreen);
			Assert.Equal("800 x 600 @ 60Hz", PlayerPrefs.GetString("SelectedResolution"));
			Assert.Same(ui.SupportedResolutionsGO[0], selected.GetValue(context));

			Toggle fullScreen = new GameObject("Full screen").AddComponent<Toggle>();
			SetFullScreenAction windowed = Scene.Child<SetFullScreenAction>(settings, "Windowed");
			windowed.Run(context);
			StandIn.Step();
			Assert.False(Screen.fullScreen);
			// Going windowed keeps the 800 x 600 size chosen above.
			Assert.Equal(600, Screen.height);
			// The toggle is turned on first, so the action has to turn it off to match windowed
			// mode.
			fullScreen.isOn = true;
			SetToggleValueWithCurrentFullScreenAction show = Scene.Child<SetToggleValueWithCurrentFullScreenAction>(settings, "Show");
			show.target = new CATarget(CATargetType.Named, "Full screen");
			show.Run(context);
			Assert.False(fullScreen.isOn);
		}
	}
}
