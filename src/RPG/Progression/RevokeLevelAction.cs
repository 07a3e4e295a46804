/*
 * Instant action that removes a number of levels from each target character that has a
 * ProgressionManager, skipping targets without one.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Revoke levels from a target.",
		"target: The character to revoke levels from.",
		"levels: The numer of levels to revoke." )]
	public class RevokeLevelAction : CATInstantAction {
		
		[Tooltip( "The character to revoke levels from." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The number of levels to revoke." )]
		public IntegerValue levels;
		
		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// The level count is read per target and passed along with the context.
				mgr.RemoveLevels( context, levels.GetValue( context ) );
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
