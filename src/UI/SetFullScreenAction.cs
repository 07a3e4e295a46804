/*
 * Switches full screen on or off while keeping the resolution last saved by the resolution
 * selector, or the current resolution when none was saved. It then waits until the end of the
 * frame.
 */
using UnityEngine;
using EldeVia.CAT;
using Values = EldeVia.CAT.Values;

namespace EldeVia.UI
{
	[CATegory("Action/UI")]
	public class SetFullScreenAction : CATYieldAction
	{
		public Values.BoolValue isFullScreen;

		protected override System.Collections.IEnumerator DoAction(CATContext context)
		{
			int width = PlayerPrefs.GetInt("SelectedResolutionWidth", Screen.currentResolution.width);
			int height = PlayerPrefs.GetInt("SelectedResolutionHeight", Screen.currentResolution.height);
			int refreshRate = PlayerPrefs.GetInt("SelectedResolutionRefreshRate", Screen.currentResolution.refreshRate);
			Screen.SetResolution(width, height, isFullScreen.GetValue(context), refreshRate);
			yield return new WaitForEndOfFrame();
		}
	}
}
