/*
 * Passes when enough target characters' experience compares true against a configured amount. Only
 * targets that have a ProgressionManager are counted. The result is computed synchronously and
 * returned as an already-resolved Deferred.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Condition/RPG/Progression" )]
	[CATDescription( "Checks if the target character has an amount of experience points.",
		"target: The character to check.",
		"experience: The amount of experience to compare.",
		"comparison: The comparison to use.",
		"range: If set to ranged comparison, the range to use.",
		"evaluationRequirement: Number of checks that must succeed." )]
	public class ExperienceCondition : CATCondition {
		
		[Tooltip( "The character to check." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The amount of experience to compare." )]
		public IntegerValue experience;
		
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
				// Targets without a ProgressionManager are left out of total, so they cannot make
				// the check fail.
				total++;
				// The amount and range are read again for each target through the context; range
				// only affects ranged comparisons.
				if ( ComparisonUtilities.Compare( comparison, mgr.experience, experience.GetValue( context ), range.GetValue( context ) ) ) {
					match++;
				}
			} );

			// For example, three counted targets with two matches give a match count of 2 against
			// a total of 3 for the requirement.
			return Deferred.Succeed( EvaluationUtilities.Evaluate( evaluationRequirement, match, total ) );
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			bld.AddRange( ValidateField( "experience" ) );
			// range is validated even when the comparison is not ranged.
			bld.AddRange( ValidateField( "range" ) );
			return bld;
		}
	}
}
