/*
 * Counts targets whose ParticleSystem is still alive and feeds that count, together with the
 * number of targets that have a ParticleSystem, to EvaluationUtilities.Evaluate. Objects without
 * the component are skipped entirely. Validate warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Particle System")]
	[CATDescription(
		"Checks if the particle system has active particles or is emitting.",
		"target: the particle system to check.",
		"evaluationRequirement: How many targets must match."
		)]
	public class ParticleSystemAliveCondition : CATCondition
    {
		[Tooltip("The particle system to check.")]
		public CATarget target;
		[Tooltip("How many targets must match.")]
		public EvaluationRequirement evaluationRequirement;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int succeeded = 0;
			int targetCount = 0;
			
			target.WithTargets( context, ( obj ) =>
			{
				var partSys = obj.GetComponent<ParticleSystem>();
				if( partSys != null )
				{
					targetCount++;
					// IsAlive with no argument also checks child particle systems, so a parent
					// whose children still have particles counts as alive.
					if( partSys.IsAlive() )
						++succeeded;
				}
			});

			return Deferred.Succeed(EvaluationUtilities.Evaluate( evaluationRequirement, succeeded, targetCount ));
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );

			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "Target is set to None and therefore this action won't do anything." ) );
			}

			return messages;
		}
	}
}
