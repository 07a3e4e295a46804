/*
 * Turns gravity on or off for each targeted object's Rigidbody, or for its Rigidbody2D by setting
 * gravityScale to 1 or 0. Run records each changed object and its prior value in three parallel
 * lists. When revertOnStop is set, Stop walks those lists and restores the recorded values.
 * Without revertOnStop, Run stops itself at once and nothing is restored.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {

	/// <summary>Enables.disables gravity on a rigidbody.</summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the gravity status of the target(s).", 
		"target: The target(s) to change the gravity status of.",
		"useGravity: The gravity status to set.",
		"revertOnStop: Should the previous gravity status be reset when the Action stops?" )]
	public class EnableGravityAction : CATAction {
		
		[Tooltip("Sets the gravity status of the target(s).")]
		public CATarget target;
		[Tooltip("The gravity status to set.")]
		public BoolValue useGravity;
		[Tooltip("Should the previous gravity status be reset when the Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// originalValues, originalValues2d and originalTargets grow together, one entry per
		/// changed object, so a single index matches all three.
		/// </summary>
		List<bool> originalValues;
		List<float> originalValues2d;
		List<GameObject> originalTargets;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }
		
        public override Deferred Run(CATContext context) {
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			originalValues = new List<bool>();
			originalValues2d = new List<float>();
			originalTargets = new List<GameObject>();

			target.WithTargets(context, (obj) => {
				Rigidbody body = obj.GetComponent<Rigidbody>();
				Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

				if(body!=null){
					originalTargets.Add(obj);
					// 3D values and 2D scales go into separate lists, each given an entry per
					// target so both are indexed as originalTargets is.
					originalValues.Add(body.useGravity);
					originalValues2d.Add(0);
					body.useGravity = useGravity.GetValue(context);
					// WakeUp brings a sleeping body back into the simulation so the change shows
					// at once.
					body.WakeUp();
				}
				else if(body2D!=null){
					originalTargets.Add(obj);
					originalValues.Add(false);
					originalValues2d.Add(body2D.gravityScale);
					// 2D has no on/off flag here: true sets scale 1 and false sets 0, so a body at
					// scale 2.5 goes to 1, and a revert restores 2.5.
					body2D.gravityScale = useGravity.GetValue(context) ? 1 : 0;
					body2D.WakeUp();
				}
			});
			if(!revertOnStop) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;

			if(revertOnStop){
				// originalTargets[i] indexes the 3D or 2D list by its shared position.
				for(int i=0;i<originalTargets.Count;i++){
					// Components are fetched again at stop time, so an object that no longer has
					// either body is skipped.
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2D = originalTargets[i].GetComponent<Rigidbody2D>();
					if(body!=null) body.useGravity = originalValues[i];
					else if(body2D!=null) body2D.gravityScale = originalValues2d[i];
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("useGravity"));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			return results;
		}
	}
}
