/*
 * Sets isOn of the Toggle on each target, optionally saving the old state to restore on Stop.
 * Without revertOnStop the action is instant and Run stops it at once; with it the action stays
 * running until stopped.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace EldeVia.CAT {
	[CATegory("Action/UI")]
	[CATDescription("Sets the isOn value of UI Toggle component.", new string[]{ "target: The object where the Toggle component can be found.", "boolValue: The new isOn value for the Toggle component.", "revertOnStop: If true, the original isOn value will be restored when the action is stopped." })]
	public class SetUIToggleAction : CATAction {
		[Tooltip("The object where the Toggle component can be found.")]
		public CATarget target;
		[Tooltip("The new isOn value for the Toggle component.")]
		public Values.BoolValue boolValue;
		[Tooltip("If true, the original isOn value will be restored when the action is stopped.")]
		public bool revertOnStop;

		private Dictionary<Toggle,bool> originalValues;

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
			originalValues = new Dictionary<Toggle, bool>();
			
			target.WithTargets(context, delegate(GameObject obj) {
				Toggle toggle = obj.GetComponent<Toggle>();
				if(toggle == null) {
					return;
				}
				if(revertOnStop) {
					// The old state is saved before the change, so Stop can restore it.
					originalValues[toggle] = toggle.isOn;
				}
				// Setting isOn on a UI Toggle fires its onValueChanged event when the state
				// actually changes.
				toggle.isOn = boolValue.GetValue(context);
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
				foreach(Toggle toggle in originalValues.Keys) {
					// Restoring through isOn also fires onValueChanged for each toggle whose state
					// changes back.
					toggle.isOn = originalValues[toggle];
				}
			}
			// Cleared after restoring so the toggles are no longer held; the next Run creates a
			// new dictionary.
			originalValues = null;
			return base.Stop();
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			errs.AddRange(ValidateField("target", target));
			errs.AddRange(ValidateField("boolValue", boolValue));
			
			if(target.type == CATargetType.None) {
				errs.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}
			return errs;
		}
	}
}
