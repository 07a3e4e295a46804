/*
 * Compares the live particle count of each target's ParticleSystem with a set count and feeds the
 * number of matches to EvaluationUtilities.Evaluate. The count and range are resolved once, before
 * the targets are visited. Targets without a ParticleSystem are left out of both the matches and
 * the total, so they neither help nor hinder any requirement. Validate checks the value fields and
 * warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Particle System")]
	[CATDescription(
		"Checks the number of currently spawned particles.",
		"target: the particle system to check.",
		"comparisonType: The comparison to use.",
		"count: The count to compare to.",
		"range: The range for range comparisons.",
		"evaluationRequirement: How many targets must match."
		)]
	public class ParticleCountCondition : CATCondition
	{
		[Tooltip("The particle system to check.")]
		public CATarget target;
		[Tooltip("The comparison to use.")]
		public ComparisonType comparisonType;
		[Tooltip("The count to compare to.")]
		public Values.IntegerValue count;
		[Tooltip("The range for range comparisons.")]
		public Values.IntegerValue range;
		[Tooltip("How many targets must match.")]
		public EvaluationRequirement evaluationRequirement;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int succeeded = 0;
			int targetCount = 0;

			int cnt = count.GetValue( context );
			int rng = range.GetValue( context );

			target.WithTargets( context, ( obj ) =>
			{
				var partSys = obj.GetComponent<ParticleSystem>();
				if( partSys != null )
				{
					targetCount++;
					switch( comparisonType )
					{
						case ComparisonType.Equal:
							if( partSys.particleCount == cnt )
								++succeeded;
							break;

						case ComparisonType.GreaterThan:
							if( partSys.particleCount > cnt )
								++succeeded;
							break;

						case ComparisonType.GreaterThanOrEqualTo:
							if( partSys.particleCount >= cnt )
								++succeeded;
							break;

						case ComparisonType.InRange:
							// The test is strict: with count 10 and range 3, 12 particles give 2 <
							// 3 and match, but 13 give 3 and fail. A range of 0 never matches.
							if( System.Math.Abs( partSys.particleCount - cnt ) < rng )
								++succeeded;
							break;

						case ComparisonType.LessThan:
							if( partSys.particleCount < cnt )
								++succeeded;
							break;

						case ComparisonType.LessThanOrEqualTo:
							if( partSys.particleCount <= cnt )
								++succeeded;
							break;

						case ComparisonType.NotEqual:
							if( partSys.particleCount != cnt )
								++succeeded;
							break;
					}
				}
			});

			return Deferred.Succeed( EvaluationUtilities.Evaluate( evaluationRequirement, succeeded, targetCount ) );
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );
			messages.AddRange( ValidateField( "count" ) );
			messages.AddRange( ValidateField( "range" ) );

			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "Target is set to None and therefore this action won't do anything." ) );
			}

			return messages;
		}
	}
}
