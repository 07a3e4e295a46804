/*
 * Replaces the global 3D physics gravity vector with a configured value and, when revertOnStop is
 * set, puts the old vector back when the action stops. The old vector is captured once per fresh
 * Run in originalGravity, which Stop reads.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT {

	/// <summary>Sets the gravity on a rigidbody.</summary>
	[CATegory("Action/Physics")]
	[CATDescription("Sets the gravity for the entire game.",
		"newGravity: The new gravity to set. Default gravity is -9.81.",
		"revertOnStop: Should the previous gravity be reset when this Action stops?")]
	public class SetGameGravityAction : CATAction {
		
		[Tooltip("The new gravity to set. Default gravity is -9.81.")]
		public Vector3Value newGravity;
		[Tooltip("Should the previous gravity be reset when this Action stops?")]
		public bool revertOnStop;
		
		Vector3 originalGravity;
		public override bool IsContinuous { get { return revertOnStop; } }
		public override bool IsInstant { get { return !revertOnStop; } }
		
        public override Deferred Run(CATContext context) {
			// A repeat Run while running does not overwrite originalGravity, so a revert still
			// returns to the value from before the first run.
			if(IsRunning) return base.Run(context);

			Deferred d = base.Run(context);
			originalGravity = Physics.gravity;
			// Physics.gravity covers 3D rigidbodies only; Rigidbody2D uses the separate 2D gravity
			// setting.
			Physics.gravity = newGravity.GetValue(context);
			
			if(!revertOnStop) Stop();
            return d;
        }

		public override bool Stop() {
			if(!IsRunning) return false;
			if(revertOnStop) Physics.gravity = originalGravity;
			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("newGravity"));
			return results;
		}
	}
}
