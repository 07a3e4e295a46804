/*
 * Instant action that resets the progression of each target that has a ProgressionManager, passing
 * the context to the manager.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Reset the progression of a target.",
		"target: The target to reset the progression of." )]
	public class ResetProgressionAction : CATInstantAction {

		[Tooltip( "The character to reset the progression of." )]
		public CATarget target = new CATarget( CATargetType.Player );

		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				mgr.ResetProgression( context );
			} );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			// Only the target needs validating, since there is no value field.
			bld.AddRange( ValidateField( "target" ) );
			return bld;
		}
	}
}
