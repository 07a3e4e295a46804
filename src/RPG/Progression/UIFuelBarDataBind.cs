/*
 * Fills the required Image in proportion to a fuel stat's current value over its maximum. BindData
 * subscribes to the fuel reference and, if it resolves to a FuelStat, to that stat's maximum too,
 * then draws once; each later change recomputes the fill.
 */
using EldeVia.CAT;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.Progression
{
	[RequireComponent(typeof(Image))]
	public class UIFuelBarDataBind : DataBindBase
	{
		// The value to fill 
		public ValueReference fuel;

		#region Cached Components
		private Image image;
		private UIImageEvents imageEvents;
		#endregion

		// Make cache things
		protected void Awake()
		{
			image = GetComponent<Image>();
			imageEvents = gameObject.GetOrAddComponent<UIImageEvents>();

			// Values don't change when there's no character.
			imageEvents.Subscribe(imageEvents.EventName, UpdateValues);
		}

		// Bind the data
		protected override void BindData()
		{
			base.BindData();
			// This subscription is stored before the FuelStat check, so it is kept even when the
			// reference holds no fuel.
			valueSubs.Add(fuel.Subscribe(context, UpdateImageFillAmount));

			var stat = fuel.GetValue(context) as FuelStat;
			if (stat == null)
				return;

			valueSubs.Add(stat.maxValue.Subscribe(context, UpdateImageFillAmount));

			UpdateImageFillAmount(null);
		}

		#region Update Functions
		private void UpdateValues(CATEvent evt)
		{

		}

		private void UpdateSprite(CATEvent evt)
		{
			image.sprite = (Sprite)evt.data;
		}

		// Update the fill amount.
		private void UpdateImageFillAmount(CATEvent evt)
		{
			var curValue = fuel.GetValue(context) as FuelStat;
			if (curValue == null)
				return;
			var valueHolder = curValue.GetComponentInParent<ValueHolder>();
			// A copy of the context is used, so the shared context's owner is left unchanged.
			var tempContext = new CATContext(context);
			if (valueHolder != null)
				tempContext.owner = valueHolder.gameObject;
			// For example, a current value of 30 and a maximum of 120 give a fill of 0.25.
			image.fillAmount = curValue.GetValue(tempContext) / curValue.maxValue.GetValue(tempContext);
		}
		#endregion

		// Validate the face
		public override List<ValidationResult> Validate()
		{
			var errors = base.Validate();
			errors.AddRange(ValidateField("imageFillAmount"));
			return errors;
		}
	}
}
