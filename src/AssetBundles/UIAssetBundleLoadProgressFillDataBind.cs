/*
 * Drives an Image's fill amount from the asset bundle service's averaged download progress. It
 * updates on every "ProgressChanged" event and once when binding. The image therefore shows full
 * when no downloads are in flight.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AssetBundles
{
	[RequireComponent(typeof(Image))]
	[CATegory("UI/AssetBundles")]
	public class UIAssetBundleLoadProgressFillDataBind : DataBindBase
	{
		private Image image;
		private UIImageEvents imageEvents;

		protected void Awake()
		{
			image = GetComponent<Image>();
			// Ensures an image-events component exists and routes its event to UpdateValues.
			imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
			imageEvents.Subscribe(imageEvents.EventName, UpdateValues);
		}

		protected override void BindData()
		{
			base.BindData();

			Conductor cond = Conductor.GetConductor();
			if (cond != null) {
				IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
				if (svc != null) {
					// The subscription is stored in valueSubs together with the base class's
					// subscriptions.
					valueSubs.Add(svc.Subscribe("ProgressChanged", UpdateImageFillAmount));
				}
			}

			// Sets the fill right away, so the bar is correct before the first progress event.
			UpdateImageFillAmount(null);
		}

		private void UpdateValues (CATEvent evt)
		{
			
		}

		private void UpdateSprite(CATEvent evt)
		{
			image.sprite = (Sprite)evt.data;
		}


		private void UpdateImageFillAmount (CATEvent evt)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null) {
				return;
			}

			IAssetBundleService svc = cond.GetLocalServiceByInterface<IAssetBundleService>();
			if (svc == null) {
				return;
			}

			image.fillAmount = svc.TotalProgress;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();

			return result;
		}

		
	}
}
