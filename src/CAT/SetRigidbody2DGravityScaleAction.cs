/*
 * Sets gravityScale on the Rigidbody2D of each targeted object, and can restore the prior scales
 * when the action stops. Run stores each body's old scale in revertTargets, keyed by the body
 * itself, and Stop walks that map when revertOnStop is set. Objects without a Rigidbody2D are
 * ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {
	/// <summary>Sets the gravity scale on a 2d rigidbody.</summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the gravity scale of the target(s) that have a Rigidbody2D attatched.", 
		"target: the target(s) that have a Rigidbody2D attatched.",
		"useGravity: The gravity scale to set.",
		"revertOnStop: Should the previous gravity scale be reset when the Action stops?" )]
	public class SetRigidbody2DGravityScaleAction : CATAction {
		
		[Tooltip("The target(s) that have a Rigidbody2D attatched.")]
		public CATarget target;
		[Tooltip("The gravity scale to set.")]
		public FloatValue gravityScale;
		[Tooltip("Should the previous gravity scale be reset when the Action stops?")]
		public bool revertOnStop;

		/// <summary>
		/// Keys are bodies, so a body reached twice in one Run makes Add throw; the targets must
		/// resolve to distinct bodies.
		/// </summary>
		Dictionary<Rigidbody2D, float> revertTargets;
		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }
		
        public override Deferred Run(CATContext context) {
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			revertTargets = new Dictionary<Rigidbody2D, float>();

			target.WithTargets(context, (obj) => {
				Rigidbody2D body = obj.GetComponent<Rigidbody2D>();
				if(body!=null){
					revertTargets.Add(body, body.gravityScale);
					// Example: a body at scale 1 given a gravityScale of 0.5 falls at half
					// strength until Stop restores 1.
					body.gravityScale = gravityScale.GetValue(context);
					body.WakeUp();
				}
			});
			if(!revertOnStop) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;
			if(revertOnStop){
				foreach(KeyValuePair<Rigidbody2D, float> pair in revertTargets){
					// The null check uses Unity's overloaded equality, so a body destroyed since
					// Run is skipped.
					if(pair.Key != null) pair.Key.gravityScale = pair.Value;
				}
			}
			return base.Stop();
		}
		
		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("gravityScale"));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			return results;
		}
	}
}
