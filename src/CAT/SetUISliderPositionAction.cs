/*
 * Sets the value of a Slider and a Scrollbar on each target, optionally saving the old values to
 * restore on Stop. Without revertOnStop the action is instant and Run stops it at once; with it
 * the action stays running. Sliders and scrollbars are kept in two separate dictionaries, and Stop
 * restores both.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	[CATDescription("Sets the position of a UI Slider or Scrollbar.", new string[]{ "target: The object where the Slider or Scrollbar component can be found.", "floatValue: The new value for the Slider/Scrollbar.", "revertOnStop: If true, the original value will be restored when the action is stopped." })]
	public class SetUISliderPositionAction : CATAction {
		[Tooltip("The object where the Slider or Scrollbar component can be found.")]
		public CATarget target;
		[Tooltip("The new value for the Slider/Scrollbar.")]
		public Values.FloatValue floatValue;
		[Tooltip("If true, the original value will be restored when the action is stopped.")]
		public bool revertOnStop;

		// Both dictionaries are recreated on every run and filled only when revertOnStop is set.
		private Dictionary<Slider,float> originalSliderValues;
		private Dictionary<Scrollbar,float> originalScrollValues;
		
		public override bool IsContinuous {
			get {
				return revertOnStop;
			}
		}
		
		public override bool IsInstant {
			get {
				return !revertOnStop;
			}
		}
		
		public override Deferred Run(CATContext context) {
			if(IsRunning) {
				return base.Run(context);
			}
			Deferred deferred = base.Run(context);
			originalSliderValues = new Dictionary<Slider, float>();
			originalScrollValues = new Dictionary<Scrollbar, float>();
			
			target.WithTargets(context, delegate(GameObject obj) {
				Slider slider = obj.GetComponent<Slider>();
				Scrollbar scroll = obj.GetComponent<Scrollbar>();
				// An object that has both components gets the value on both.
				if(slider == null && scroll == null) {
					return;
				}
				if(slider != null) {
					if(revertOnStop) {
						originalSliderValues[slider] = slider.value;
					}
					// The float value is read again for each component and each target.
					slider.value = floatValue.GetValue(context);
				}
				if(scroll != null) {
					if(revertOnStop) {
						originalScrollValues[scroll] = scroll.value;
					}
					scroll.value = floatValue.GetValue(context);
				}
			});
			if(!IsContinuous) {
				Stop();
			}
			return deferred;
		}
		
		public override bool Stop() {
			if(!IsRunning) {
				return false;
			}
			if(revertOnStop) {
				// Every saved slider and scrollbar gets back the value it had before this run.
				foreach(Slider slider in originalSliderValues.Keys) {
					slider.value = originalSliderValues[slider];
				}
				foreach(Scrollbar scroll in originalScrollValues.Keys) {
					scroll.value = originalScrollValues[scroll];
				}
			}
			return base.Stop();
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			errs.AddRange(ValidateField("target", target));
			errs.AddRange(ValidateField("floatValue", floatValue));
			
			if(target.type == CATargetType.None) {
				errs.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}
			// Only the field's stored value is range-checked, and an out-of-range value gives a
			// warning, not an error.
			if(floatValue.value < 0 || floatValue.value > 1) {
				errs.Add(ValidationResult.Warning(this, "floatValue", "Float value must be between 0 and 1."));
			}
			return errs;
		}
	}
}
