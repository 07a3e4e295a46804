/*
 * Compares each target character's level against a configured level and passes when enough targets
 * satisfy the comparison. Each target with a ProgressionManager adds one to the total, and one to
 * the matches when ComparisonUtilities.Compare accepts its level. The range value is passed along
 * for ranged comparisons. EvaluationUtilities.Evaluate combines the counts under
 * evaluationRequirement, and the result is returned as a resolved Deferred.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Check the target character's level.
	/// </summary>
	[CATegory("Condition/RPG/Progression"), CATDescription("Checks the target character's level.", new string[]
	{
		"target: The character to check.",
		"experience: The level to compare.",
		"comparison: The comparison to use.",
		"range: If set to ranged comparison, the range to use.",
		"evaluationRequirement: Number of checks that must succeed."
	})]
	public class LevelCondition : CATCondition
	{
		[Tooltip("The character to check.")]
		public CATarget target = new CATarget(CATargetType.Player);

		[Tooltip("The level to compare.")]
		public IntegerValue level;

		[Tooltip("The method of comparison.")]
		public ComparisonType comparison;

		[Tooltip("If set to ranged comparison, the range to use.")]
		public IntegerValue range;

		[Tooltip("Number of checks that must succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int total = 0;
			int match = 0;

			this.target.WithTargets( context, delegate ( GameObject obj )
			{
				ProgressionManager manager = obj.GetComponent<ProgressionManager>();

				if ( manager == null )
				{
					return;
				}

				// Targets without a ProgressionManager returned above, so they are not part of the
				// total.
				++total;

				// The level and range values are read again for each target through the current
				// context.
				if ( ComparisonUtilities.Compare( comparison, manager.level, level.GetValue( context ), range.GetValue( context ) ) )
				{
					++match;
				}
			});

			bool passed = EvaluationUtilities.Evaluate( evaluationRequirement, match, total );

			return Deferred.Succeed( passed );
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange( ValidateField( "target" ) );
			results.AddRange( ValidateField( "level" ) );
			// range is validated even when the chosen comparison does not use it.
			results.AddRange( ValidateField( "range" ) );

			return results;
		}
	}
}
