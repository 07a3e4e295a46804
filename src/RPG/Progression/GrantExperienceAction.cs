/*
 * Instant action that adds experience to each target character that has a ProgressionManager.
 * Targets without one are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Grant experience to a target.",
		"target: The character to grant experience to.",
		"amount: The amount of experience to grant." )]
	public class GrantExperienceAction : CATInstantAction {

		[Tooltip( "The character to grant experience to." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The amount of experience to grant." )]
		public IntegerValue amount;
		
		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// The amount is read once per target, not once per run, and the context is passed
				// on to the manager.
				mgr.GrantExperience( context, amount.GetValue( context ) );
			} );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			// Validation covers the target and the amount on top of the base checks.
			bld.AddRange( ValidateField( "amount" ) );
			return bld;
		}
	}
}
