/*
 * Passes when enough target characters' skill points compare true against a configured amount.
 * Only targets that have a ProgressionManager count toward the total. The result comes back as an
 * already-resolved Deferred.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Condition/RPG/Progression" )]
	[CATDescription( "Checks if the target character has an amount of skill points.",
		"target: The character to check.",
		"points: The amount of skill points to compare.",
		"comparison: The comparison to use.",
		"range: If set to ranged comparison, the range to use.",
		"evaluationRequirement: Number of checks that must succeed." )]
	public class HasSkillPointsCondition : CATCondition {

		[Tooltip( "The character to check." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The amount of skill points to compare." )]
		public IntegerValue points;
		
		[Tooltip( "The comparison to use." )]
		public ComparisonType comparison;
		
		[Tooltip( "If set to ranged comparison, the range to use." )]
		public IntegerValue range;
		
		[Tooltip( "Number of checks that must succeed." )]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets ) {
			int total = 0;
			int match = 0;

			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				// Targets without a manager are excluded from total, not counted as failures.
				total++;
				// The points and range are read per target; range only matters for ranged
				// comparisons.
				if ( ComparisonUtilities.Compare( comparison, mgr.skillPoints, points.GetValue( context ), range.GetValue( context ) ) ) {
					match++;
				}
			} );

			// For example, one match out of two counted targets passes Any but not a requirement
			// that all must match.
			return Deferred.Succeed( EvaluationUtilities.Evaluate( evaluationRequirement, match, total ) );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			bld.AddRange( ValidateField( "points" ) );
			bld.AddRange( ValidateField( "range" ) );
			return bld;
		}
	}
}
