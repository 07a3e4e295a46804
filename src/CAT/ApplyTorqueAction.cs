/*
 * Spins each targeted object's Rigidbody, or failing that its Rigidbody2D, with a configured
 * torque, either once or every fixed update. Run resolves the targets, starts one coroutine per
 * body and records it in appliedTorques. Unless continuous is set, Run then calls Stop at once.
 * Stop halts every recorded coroutine before calling base.Stop. Validate warns on a None target or
 * on a literal zero torque.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections;

namespace EldeVia.CAT {

	/// <summary>Applies an ammout of torque to a rigidbody.</summary>
	[CATegory("Action/Physics")]
	[CATDescription("Applies an amount of torque to the target, potentially every fixed update.", 
		"target: The object(s) to apply torque to.", 
		"torqueAmount: The amount of torque to apply along each axis.",
		"forceMode: The force mode to use for 3d operations.",
		"forceMode2D: The force mode to use for 2d operations.",
		"continuous: If true, this will apply torque every fixed update until stopped.")]
	public class ApplyTorqueAction : CATAction {
		
		[Tooltip("The object(s) to apply torque to.")]
		public CATarget target;
		[Tooltip("The ammount of torque to apply along each axis. For 2D only the X-Axis applies torque to the body.")]
		public Vector3Value torqueAmount;
		[Tooltip("The force mode to use for 3d operations.")]
		public ForceMode forceMode;
		[Tooltip("The force mode to use for 2d operations.")]
		public ForceMode2D forceMode2D;
		[Tooltip("If true, this will apply torque every fixed update until stopped.")]
		public bool continuous;

		public override bool IsContinuous { get { return continuous; } }
		public override bool IsInstant { get { return !continuous; } }

		/// <summary>
		/// Rebuilt by every fresh Run, so Stop halts only the coroutines of the latest run.
		/// </summary>
		List<IEnumerator> appliedTorques;

        public override Deferred Run(CATContext context) {
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			appliedTorques = new List<IEnumerator>();
			
			target.WithTargets(context, (obj) => {
				Rigidbody body = obj.GetComponent<Rigidbody>();
				Rigidbody2D body2D = obj.GetComponent<Rigidbody2D>();

				IEnumerator torque = null;
				if(body!=null){
					torque = ApplyTorque(body, torqueAmount.GetValue(context));
				}
				else if(body2D!=null){
					// The Vector3 becomes a Vector2 here by dropping z, and ApplyTorque2D then
					// uses only x, so a torque of (4, 7, 9) gives a 2D torque of 4.
					torque = ApplyTorque2D(body2D, torqueAmount.GetValue(context));
				}

				if(torque!=null){
					appliedTorques.Add(torque);
					// The coroutine reaches its first AddTorque before this call returns, so an
					// instant run still applies torque once before Stop halts it.
					StartCoroutine(torque);
				}
			});

			// Instant mode ends the action inside Run, after each body has had one push.
			if(!continuous) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;

			for(int i=0;i<appliedTorques.Count;i++){
				StopCoroutine(appliedTorques[i]);
			}

			return base.Stop();
		}

		IEnumerator ApplyTorque(Rigidbody body, Vector3 torqueAmount) {
			// Because continuous is read on every pass, clearing it while the action runs lets
			// each loop end after its current fixed update wait.
			do {
				body.AddTorque(torqueAmount, forceMode);
				yield return new WaitForFixedUpdate();
			} while (continuous);
			yield return null;
		}

		IEnumerator ApplyTorque2D(Rigidbody2D body2D, Vector2 torqueAmount) {
			do {
				body2D.AddTorque(torqueAmount.x, forceMode2D);
				yield return new WaitForFixedUpdate();
			} while (continuous);
			yield return null;
		}
		
		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target", target));
			results.AddRange(ValidateField("torqueAmount", torqueAmount));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			if(!torqueAmount.IsReference && torqueAmount.value.magnitude == 0) results.Add(ValidationResult.Warning(this, "torqueAmount", "No torque is specified, so nothing will happen."));
			return results;
		}
	}
}
