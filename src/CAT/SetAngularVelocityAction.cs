/*
 * Sets the angular velocity of each targeted object's Rigidbody or Rigidbody2D, and can restore
 * the prior values when the action stops. For 3D bodies, the x, y and z flags choose which axes
 * take the new value and which keep the current one. Run records every changed object and its old
 * velocity in parallel lists, which Stop reads back when revertOnStop is set. Objects without
 * either body only log a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using System;

namespace EldeVia.CAT {
	[CATegory("Action/Physics")]
	[CATDescription("Sets the angular velocity to a Rigidbody(2D) attached to the target(s).",
		"target: The object(s) to set the angular velocity of.", 
		"newVelocity: The new angular velocity to set.",
		"revertOnStop: When this action stops, should the previous angular velocity be reset to the target(s)?")]
	public class SetAngularVelocityAction : CATAction {
		[Tooltip("The object(s) to set the velocity of.")]
		public CATarget target;
		[Tooltip("The new angular velocity to set.")]
		public Vector3Value newVelocity;
		[Tooltip("When this action stops, should the previous angular velocity be reset to the target(s)?")]
		public bool revertOnStop;

		List<Vector3> originalValues;
		List<float> original2DValues;
		List<GameObject> originalTargets;

		/// <summary>
		/// Per-axis switches for 3D bodies; each defaults to true, so all three axes are replaced.
		/// </summary>
		public BoolValue x = new BoolValue(true);
		public BoolValue y = new BoolValue(true);
		public BoolValue z = new BoolValue(true);

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }
		
        public override Deferred Run(CATContext context) {
			// A repeat Run while running leaves the originals recorded by the first run untouched.
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			
			originalValues = new List<Vector3>();
			original2DValues = new List<float>();
			originalTargets = new List<GameObject>();

			target.WithTargets(context, (obj) => {
				Rigidbody body = obj.GetComponent<Rigidbody>();
				Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();
				
				Vector3 v = newVelocity.GetValue(context);
				if(body!=null){
					// Worked example: newVelocity (5, 0, 0) with y false and a current velocity of
					// (1, 2, 3) gives (5, 2, 0).
					v = new Vector3(x.GetValue(context) ? v.x : body.angularVelocity.x, y.GetValue(context) ? v.y : body.angularVelocity.y, z.GetValue(context) ? v.z : body.angularVelocity.z);
					originalTargets.Add(obj);
					originalValues.Add(body.angularVelocity);
					original2DValues.Add(0);
					body.angularVelocity = v;
					body.WakeUp();
				}
				else if(body2D!=null){
					originalTargets.Add(obj);
					// A zero placeholder keeps originalValues aligned with originalTargets for 2D
					// entries.
					originalValues.Add(Vector3.zero);
					original2DValues.Add(body2D.angularVelocity);
					// A 2D body spins about one axis, so only the z component is used and the x, y
					// and z flags play no part.
					body2D.angularVelocity = newVelocity.GetValue(context).z;
					body2D.WakeUp();
				}
				else{
					// Objects with neither body are not recorded, so Stop never visits them.
					Debug.LogWarning(obj.name + " does not contain a Rigidbody or Rigidbody2D component.", obj);
				}
			});
			if(!revertOnStop) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;

			if(revertOnStop){
				// One index serves both the 3D and 2D lists, which Run fills for every target.
				for(int i=0;i<originalTargets.Count;i++){
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2D = originalTargets[i].GetComponent<Rigidbody2D>();
					if(body!=null) body.angularVelocity = originalValues[i];
					else if(body2D!=null) body2D.angularVelocity = original2DValues[i];
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("newVelocity"));
			if(target != null && target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			return results;
		}
	}
}
