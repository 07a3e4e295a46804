/*
 * Sets the kinematic flag on each targeted object's Rigidbody, or failing that its Rigidbody2D,
 * and can restore the earlier flags when the action stops. Run fills two parallel lists, one of
 * objects and one of prior flags, which Stop reads when revertOnStop is set; otherwise Run stops
 * itself at once. Objects with neither body are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using System;

namespace EldeVia.CAT {

	/// <summary>Sets the kinematic status of a rigidbody.</summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the kinematic status of the target(s).", 
		"target: The target(s) to change the kinematic status of.",
		"isKinematic: The kinematic status to set.",
		"revertOnStop: Should the previous kinematic status be reset when the Action stops?" )]
	public class SetKinematicAction : CATAction {
		[Tooltip("Sets the kinematic state of the target(s).")]
		public CATarget target;
		[Tooltip("The kinematic state to set.")]
		public BoolValue isKinematic;
		[Tooltip("Should the previous kinematic state be reset when the Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// One bool list serves both body kinds, because both expose the same isKinematic flag.
		/// </summary>
		List<bool> originalValues;
		List<GameObject> originalTargets;

		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }
		
        public override Deferred Run(CATContext context) {
			// A repeat Run while running keeps the flags recorded by the first run.
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			originalValues = new List<bool>();
			originalTargets = new List<GameObject>();

			target.WithTargets(context, (obj) => {
				Rigidbody body = obj.GetComponent<Rigidbody>();
				Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

				if(body!=null){
					originalTargets.Add(obj);
					originalValues.Add(body.isKinematic);
					body.isKinematic = isKinematic.GetValue(context);
					// WakeUp puts a sleeping body back into the simulation so it responds to the
					// changed flag.
					body.WakeUp();
				}
				else if(body2D!=null){
					originalTargets.Add(obj);
					originalValues.Add(body2D.isKinematic);
					body2D.isKinematic = isKinematic.GetValue(context);
					body2D.WakeUp();
				}
			});
			// When revertOnStop is false, Stop restores nothing, so the change stays.
			if(!revertOnStop) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;

			if(revertOnStop){
				for(int i=0;i<originalTargets.Count;i++){
					// The body kind is looked up again here; with both kinds present the Rigidbody
					// wins, as it did in Run.
					Rigidbody body = originalTargets[i].GetComponent<Rigidbody>();
					Rigidbody2D body2D = originalTargets[i].GetComponent<Rigidbody2D>();
					if(body!=null) body.isKinematic = originalValues[i];
					else if(body2D!=null) body2D.isKinematic = originalValues[i];
				}
			}

			return base.Stop();
		}
		
		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("isKinematic"));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			return results;
		}
	}
}
