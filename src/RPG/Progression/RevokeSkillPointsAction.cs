/*
 * Instant action that removes skill points from each target character that has a
 * ProgressionManager, skipping targets without one.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Revoke skill points from a target.",
		"target: The character to revoke skill points from.",
		"skillPoints: The numer of skill points to revoke." )]
	public class RevokeSkillPointsAction : CATInstantAction {
		
		[Tooltip( "The character to revoke skill points from." )]
		public CATarget target = new CATarget( CATargetType.Player );

		[Tooltip( "The number of skill points to revoke." )]
		public IntegerValue skillPoints;
		
		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// As in the skill point grant, no context reaches the manager; it is only used to
				// read the amount.
				mgr.RevokeSkillPoints( skillPoints.GetValue( context ) );
			} );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			// Validation covers the target and the skillPoints value.
			bld.AddRange( ValidateField( "skillPoints" ) );
			return bld;
		}
	}
}
