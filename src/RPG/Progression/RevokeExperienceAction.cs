/*
 * Instant action that removes experience from each target character that has a ProgressionManager,
 * skipping targets without one.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Revoke experience from a target.",
		"target: The character to revoke experience from.",
		"amount: The amount of experience to revoke." )]
	public class RevokeExperienceAction : CATInstantAction {
		
		[Tooltip( "The character to revoke experience from." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The amount of experience to revoke." )]
		public IntegerValue amount;
		
		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// The amount is read once per target and handed to the manager with the context.
				mgr.RemoveExperience( context, amount.GetValue( context ) );
			} );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			// Validation covers the target and the amount.
			bld.AddRange( ValidateField( "amount" ) );
			return bld;
		}
	}
}
