/*
 * Pushes each targeted object's Rigidbody, or failing that its Rigidbody2D, with a configured
 * force, either once or every fixed update. Run resolves the targets, starts one coroutine per
 * body and keeps each coroutine in appliedForces so Stop can end them all. Without continuous, Run
 * calls Stop straight away. Validate warns when there is no target or when a literal force is
 * zero.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections;

namespace EldeVia.CAT {

	/// <summary>Applies an ammout of force to a rigidbody.</summary>
	[CATegory("Action/Physics")]
	[CATDescription("Applies an amount of force to the target, potentially every fixed update.", 
		"target: The object(s) to apply force to.", 
		"forceAmount: The amount of force to apply along each axis.",
		"forceMode: The force mode to use for 3d operations.",
		"forceMode2D: The force mode to use for 2d operations.",
		"continuous: If true, this will apply force every fixed update until stopped.")]
	public class ApplyForceAction : CATAction {
		
		[Tooltip("The object(s) to apply force to.")]
		public CATarget target;
		[Tooltip("The amount of force to apply along each axis.")]
		public Vector3Value forceAmount;
		[Tooltip("The force mode to use for 3d operations.")]
		public ForceMode forceMode;
		[Tooltip("The force mode to use for 2d operations.")]
		public ForceMode2D forceMode2D;
		[Tooltip("If true, this will apply force every fixed update until stopped.")]
		public bool continuous;

		public override bool IsContinuous { get { return continuous; } }
		public override bool IsInstant { get { return !continuous; } }

		/// <summary>
		/// Holds the coroutines started by the latest fresh Run; it is rebuilt each time, so Stop
		/// ends only those.
		/// </summary>
		List<IEnumerator> appliedForces;

        public override Deferred Run(CATContext context) {
			// A repeat Run while already running does no per-target work and starts no new
			// coroutines.
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			appliedForces = new List<IEnumerator>();
			
			target.WithTargets(context, (obj) => {
				Rigidbody body = obj.GetComponent<Rigidbody>();
				Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

				IEnumerator applyForce = null;
				if(body!=null){
					// A body with both components gets only the 3D force, because the 2D branch is
					// then skipped.
					applyForce = ApplyForce(body, forceAmount.GetValue(context));
				}
				else if(body2D!=null){
					applyForce = ApplyForce2D(body2D, forceAmount.GetValue(context));
				}

				if(applyForce!=null){
					appliedForces.Add(applyForce);
					// StartCoroutine runs the body up to its first yield at once, so one AddForce
					// happens here even when Stop follows right after.
					StartCoroutine(applyForce);
				}
			});

			if(!continuous) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;

			for(int i=0;i<appliedForces.Count;i++){
				StopCoroutine(appliedForces[i]);
			}

			return base.Stop();
		}

		IEnumerator ApplyForce(Rigidbody body, Vector3 forceAmount) {
			// The do-while applies force at least once; with continuous false, the loop ends after
			// the first fixed update wait.
			do {
				body.AddForce(forceAmount, forceMode);
				yield return new WaitForFixedUpdate();
			} while (continuous);
			yield return null;
		}

		IEnumerator ApplyForce2D(Rigidbody2D body2D, Vector2 forceAmount) {
			do {
				body2D.AddForce(forceAmount, forceMode2D);
				yield return new WaitForFixedUpdate();
			} while (continuous);
			yield return null;
		}
		
		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target", target));
			results.AddRange(ValidateField("forceAmount", forceAmount));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			// Only a literal value is checked here; a reference value is resolved through GetValue
			// when the action runs.
			if(!forceAmount.IsReference && forceAmount.value.magnitude == 0) results.Add(ValidationResult.Warning(this, "forceAmount", "No force is specified, so nothing will happen."));
			return results;
		}
	}
}
