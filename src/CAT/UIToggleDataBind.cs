using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    //uGUI Toggle data binding class. 
	//As usual, we bind our properties between UI Events, and calling the set
	//on the properties to calls to external values.
	[CATegory("UI")]
	[RequireComponent(typeof(UnityEngine.UI.Toggle))]
    public class UIToggleDataBind : DataBindBase
    {
        /// <summary>
        /// Only a reference value is bound. A literal here is never read or written by this
        /// component.
        /// </summary>
        public EldeVia.CAT.Values.BoolValue toggleValue;

		//Cached Component References
		UnityEngine.UI.Toggle toggle;
		UIToggleEvents toggleEvents;

		protected void Awake()
		{
			//Lets cache our Component References to try and avoid calling GetComponents every Update
			toggle = GetComponent<UnityEngine.UI.Toggle>();
			// GetOrAddComponent lets several binders on one object share one event source.
			toggleEvents = gameObject.GetOrAddComponent<UIToggleEvents>();
			
			//We bind our function 'UpdateValues' to get the events coming from UIToggleEvents
			toggleEvents.Subscribe(toggleEvents.EventName, UpdateValues);
		}

		protected override void BindData()
		{
			base.BindData();
			
			//If the value is a reference, we bind the Toggle UpdateToggle function to the value, and we make the current
			//toggle value = the current named value.
			if(toggleValue.IsReference)
			{
				valueSubs.Add(toggleValue.Subscribe(context, UpdateToggle));
				// Applying the current value right after subscribing makes the toggle show it at
				// once. Setting isOn raises onValueChanged when the state differs, which sends it
				// back through UpdateValues.
				toggle.isOn = toggleValue.GetValue(context);
			}
		}

		//When the toggle changes, push its state to the named value.
		private void UpdateValues(CATEvent evt)
		{
			// The event carries the Toggle itself, so the state is read from the component.
			UnityEngine.UI.Toggle toggle = (evt.data as UnityEngine.UI.Toggle);

			//If the value of tour IsReference is true, call the set function on the shared value.
			//This type of binding has a single direction, for name value updates the actual toggle,
			//and a toggle change updates the name value.
			if(toggleValue.IsReference)
			{
				toggleValue.SetValue(context, toggle.isOn);
			}
		}

        //When the name value is changed, it simply sets toggle.isOn
		private void UpdateToggle(CATEvent evt)
		{
            // evt.data must be a boxed bool. Any other value, null included, throws on the cast.
            toggle.isOn = (bool)evt.data;
		}

		//Validation function that simple checks that the name values are valid, to prevent null dereferences.
		public override System.Collections.Generic.List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("toggleValue"));

			return results;
		}
	}
}
