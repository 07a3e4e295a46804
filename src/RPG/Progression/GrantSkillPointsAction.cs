/*
 * Instant action that grants skill points to each target character that has a ProgressionManager,
 * skipping targets without one.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Grant skill points to a target.",
		"target: The character to grant skill points to.",
		"skillPoints: The numer of skill points to grant." )]
	public class GrantSkillPointsAction : CATInstantAction {
		
		[Tooltip( "The character to grant skill points to." )]
		public CATarget target = new CATarget( CATargetType.Player );

		[Tooltip( "The number of skill points to grant." )]
		public IntegerValue skillPoints;
		
		protected override void DoAction( CATContext context ) {
			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// Unlike the experience and level grants, no context is passed to the manager; the
				// context is only used to read the value.
				mgr.GrantSkillPoints( skillPoints.GetValue( context ) );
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
