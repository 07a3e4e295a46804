/*
 * Presents the player's chosen resolution as a GameObject value. GetValue reads the saved
 * resolution string, falling back to the current screen resolution, and returns the matching entry
 * from the UI service's supported resolutions, or null. SetValue saves the resolution's string,
 * width, height and refresh rate to PlayerPrefs, applies it and then fires a change event.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.UI
{
	public class SelectedResolutionValueComponent : CATCustomValueComponent<GameObject>
	{
		public string SelectedValue;

		public override GameObject GetValue(CATContext context)
		{
			UIService uiService = Conductor.instance.GetLocalServiceByInterface<IUIService>() as UIService;
			string resString = PlayerPrefs.GetString("SelectedResolution", Screen.currentResolution.ToString());
			foreach(GameObject obj in uiService.SupportedResolutionsGO)
			{
				if(obj.GetComponent<ResolutionComponent>().ResolutionString == resString)
				{
					SelectedValue = obj.GetComponent<ResolutionComponent>().ResolutionString;
					return obj;
				}
			}

			return null;
		}

		public override void SetValue(CATContext context, GameObject val)
		{
			ResolutionComponent res = val.GetComponent<ResolutionComponent>();
			if (res == null)
				return;

			PlayerPrefs.SetString("SelectedResolution", res.ResolutionString);
			PlayerPrefs.SetInt("SelectedResolutionWidth", res.Resolution.width);
			PlayerPrefs.SetInt("SelectedResolutionHeight", res.Resolution.height);
			// SetFullScreenAction reads back the separate width, height and refresh rate keys when
			// it switches mode.
			PlayerPrefs.SetInt("SelectedResolutionRefreshRate", res.Resolution.refreshRate);

			StartCoroutine(DelayUpdate(res));
			valueHolder.FireEvent(name, val);
		}

		System.Collections.IEnumerator DelayUpdate(ResolutionComponent resolution)
		{
			Screen.SetResolution(resolution.Resolution.width, resolution.Resolution.height, Screen.fullScreen, resolution.Resolution.refreshRate);
			yield return new WaitForEndOfFrame();
		}
	}
}
