/*
 * Instant action that grants a number of levels to each target character that has a
 * ProgressionManager, skipping targets without one.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Grant levels to a target.",
		"target: The character to grant levels to.",
		"levels: The numer of levels to grant." )]
	public class GrantLevelAction : CATInstantAction {

		[Tooltip( "The character to grant levels to." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The number of levels to grant." )]
		public IntegerValue levels;
		
		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// The level count is read per target and passed to the manager together with the
				// context.
				mgr.GrantLevels( context, levels.GetValue( context ) );
			} );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			// levels must validate along with the target.
			bld.AddRange( ValidateField( "levels" ) );
			return bld;
		}
	}
}
