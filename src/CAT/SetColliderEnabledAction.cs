/*
 * Enables or disables the Collider, or failing that the Collider2D, on each targeted object, and
 * can restore each one's earlier state when the action stops. Run records the object and its prior
 * enabled flag in two parallel lists, which Stop walks when revertOnStop is set. Without
 * revertOnStop, Run stops itself at once.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {
	[CATegory("Action/Physics")]
	[CATDescription("Sets the enabled status of the targeted Collider(s).", 
		"target: The object(s) to set the new enabled status to.",
		"isEnabled: The new enabled status.",
		"revertOnStop: When this Action stops, should the previous enabled status be reset to the target(s)?")]
	public class SetColliderEnabledAction : CATAction {
		[Tooltip("The object(s) to set the new enabled status to.")]
		public CATarget target;
		[Tooltip("The new enabled status.")]
		public BoolValue isEnabled;
		[Tooltip("When this Action stops, should the previous enabled status be reset to the target(s)?")]
		public bool revertOnStop;

		/// <summary>
		/// Holds one prior enabled flag per recorded object, 3D or 2D alike, at the same index as
		/// originalTargets.
		/// </summary>
		List<bool> originalValues;
		List<GameObject> originalTargets;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }

		public override Deferred Run(CATContext context) {
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			
			originalValues = new List<bool>();
			originalTargets = new List<GameObject>();

			target.WithTargets(context, (obj) => {
				Collider col = obj.GetComponent<Collider>();
				Collider2D col2D = obj.GetComponent<Collider2D>();
				// Objects with no collider of either kind are left out of both lists, which keeps
				// the lists aligned.
				if(col==null && col2D == null) return;

				originalTargets.Add(obj);
				// With both kinds present, only the 3D Collider is changed, and Stop restores that
				// same one.
				if(col!=null){
					originalValues.Add(col.enabled);
					col.enabled = isEnabled.GetValue(context);
				}
				else if(col2D!=null){
					originalValues.Add(col2D.enabled);
					col2D.enabled = isEnabled.GetValue(context);
				}
			});
			// Instant mode ends inside Run, and Stop then restores nothing because revertOnStop is
			// false.
			if(!revertOnStop) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;

			if(revertOnStop){
				for(int i=0;i<originalTargets.Count;i++){
					Collider col = originalTargets[i].GetComponent<Collider>();
					Collider2D col2D = originalTargets[i].GetComponent<Collider2D>();

					if(col!=null){
						col.enabled = originalValues[i];
					}else if(col2D!=null){
						col2D.enabled = originalValues[i];
					}
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("isEnabled"));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			return results;
		}
	}
}
