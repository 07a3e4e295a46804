using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	/// <summary>
	/// Used to bind Unity UI image fill amount and just fill amount. No sprite or color is supported here.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class UIImageFillAmountDataBind : DataBindBase
	{
		/// <summary>
		/// The image fill amount.
		/// </summary>
		public Values.FloatValue imageFillAmount = new Values.FloatValue(1);

		/// <summary>
		/// The Unity UI image.
		/// </summary>
		private Image image;

		/// <summary>
		/// The UIImageEvents.
		/// </summary>
		private UIImageEvents imageEvents;

		/// <summary>
		/// Run initial setup.
		/// </summary>
		protected void Awake()
		{
			this.image = GetComponent<Image>();
			this.imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();
			// Reuses UIImageEvents, which polls only sprite and colour, so a fill change alone
			// does not trigger the write-back.
			this.imageEvents.Subscribe(this.imageEvents.EventName, UpdateValues);
		}

		/// <summary>
		/// Updates this instance.
		/// </summary>
		protected override void BindData()
		{
			base.BindData();

			if (this.imageFillAmount.IsReference)
			{
				this.valueSubs.Add(this.imageFillAmount.Subscribe(this.context, UpdateImageFillAmount));
				// The default of 1 applies only when the value is a literal, and then it is never
				// pushed to the image.
				this.image.fillAmount = this.imageFillAmount.GetValue(this.context);
			}
		}

		/// <summary>
		/// Updates context values with the current widget values.
		/// </summary>
		/// <param name="evt">The Image event.</param>
		private void UpdateValues(CATEvent evt)
		{
			Image img = evt.data as Image;

			if (this.imageFillAmount.IsReference)
			{
				this.imageFillAmount.SetValue(this.context, img.fillAmount);
			}
		}

		/// <summary>
		/// Updates the sprite.
		/// </summary>
		/// <param name="sprite">The new sprite.</param>
		private void UpdateSprite(CATEvent sprite)
		{
			this.image.sprite = (Sprite)sprite.data;
		}

		/// <summary>
		/// Sets the image fill amount.
		/// </summary>
		/// <param name="newFillAmount">The new fill amount.</param>
		private void UpdateImageFillAmount(CATEvent newFillAmount)
		{
			// An unboxing cast: the data must be a float exactly, and an int or double throws.
			this.image.fillAmount = (float)newFillAmount.data;
		}


		/// <summary>
		/// Validate the instance.
		/// </summary>
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("imageFillAmount"));

			return results;
		}

	}
}
