using UnityEngine;

namespace EldeVia.CAT 
{
	//uGUI Slider data binding class. 
	//As usual, we bind our properties between UI Events, and calling the set
	//on the properties to calls to external values.
	[CATegory("UI")]
	[RequireComponent(typeof(UnityEngine.UI.Slider))]
	public class UISliderDataBind : DataBindBase
	{
		/// <summary>
		/// Only a reference value is bound. A literal here is never read or written by this
		/// component.
		/// </summary>
		public EldeVia.CAT.Values.FloatValue sliderValue;

		//Cached Component References
		UnityEngine.UI.Slider slider;
		UISliderEvents sliderEvents;

		protected void Awake()
		{
			//Lets cache our Component References to try and avoid calling GetComponents every Update
			slider = GetComponent<UnityEngine.UI.Slider>();
			// GetOrAddComponent lets several binders on one object share one event source instead
			// of each adding its own.
			sliderEvents = gameObject.GetOrAddComponent<UISliderEvents>();
			
			//We bind our function 'UpdateValues' to get the events coming from UISliderEvents
			sliderEvents.Subscribe(sliderEvents.EventName, UpdateValues);
		}

		protected override void BindData()
		{
			base.BindData();

			//If the value is a reference, we bind the Slider UpdateSlider function to the value, and we make the current
			//slider value = the current named value.
			if(sliderValue.IsReference)
			{
				valueSubs.Add(sliderValue.Subscribe(context, UpdateSlider));
				// Applying the current value right after subscribing makes the slider show it
				// without waiting for the first change. Setting slider.value raises onValueChanged
				// when the value differs, which sends the same value back through UpdateValues.
				slider.value = sliderValue.GetValue(context);
			}
		}

		//When the slider changes, push its value to the named value.
		private void UpdateValues(CATEvent evt)
		{
			// The event carries the Slider itself, so the value is read from the component rather
			// than passed as a float.
			UnityEngine.UI.Slider slider = (evt.data as UnityEngine.UI.Slider);

			//If the value of tour IsReference is true, call the set function on the shared value.
			//This type of binding has a single direction, for name value updates the actual slider,
			//and a slider change updates the name value.
			if(sliderValue.IsReference)
			{
				sliderValue.SetValue(context, slider.value);
			}
		}

		//When the name value is changed, it simply sets slider.value
		private void UpdateSlider(CATEvent evt)
		{
			// CoerceData converts whatever the named value delivers to a float before it reaches
			// the slider.
			slider.value = CoerceData<float>(evt.data);
		}

		//Validation function that simple checks that the name values are valid, to prevent null dereferences.
		public override System.Collections.Generic.List<ValidationResult> Validate()
		{
			System.Collections.Generic.List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField("sliderValue"));

			return results;
		}
	}
} //namespace CAT
