/*
 * Counts how many targeted objects carry a ParticleSystem that is playing. That count, together
 * with the number of objects that had a ParticleSystem at all, goes to
 * EvaluationUtilities.Evaluate under the chosen requirement. Validate warns when the target is
 * None.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Particle System"),
	 CATDescription(
		 "Checks if the particle system is playing.",
		 "target: the particle system to check.",
		 "evaluationRequirement: How many targets must match.")]
	public class ParticleSystemPlayingCondition : CATCondition
	{
		[Tooltip("The particle system to check.")]
		public CATarget target;
		[Tooltip("How many targets must match.")]
		public EvaluationRequirement evaluationRequirement;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			int succeeded = 0;
			int targetCount = 0;

			target.WithTargets(context, obj =>
			{
				var ps = obj.GetComponent<ParticleSystem>();
				// Only the object's own ParticleSystem is read, not those of its children. An
				// object without one is skipped before targetCount is incremented, so it never
				// counts as a failure.
				if (ps == null) return;
				targetCount++;
				if (ps.isPlaying)
				{
					succeeded++;
				}
			});

			return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, succeeded, targetCount));
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target",
					"Target is set to None and therefore this action won't do anything."));
			}
			return results;
		}
	}
}
