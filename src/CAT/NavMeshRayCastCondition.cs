/*
 * Checks NavMesh line of sight between every start position and every end position, with each pair
 * counting as one trial. A pair succeeds when NavMesh.Raycast reports no hit. The success and
 * total counts go with evaluationRequirement to EvaluationUtilities.Evaluate, whose answer is the
 * result.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.CAT
{
	[CATegory("Condition/Spatial"),
	CATDescription(
		"Casts a ray along the NavMesh and succeeds if there is an unobstructed path between the start and end.",
		 "start: Start position for the ray.",
		 "end: End position for the ray.",
		 "areaMask: Defines which NavMesh areas are allowed. Defaults to all.",
		 "evaluationRequirement: if multiple rays are cast, how many must pass the test.")]
	public class NavMeshRayCastCondition : CATCondition
	{
		[Tooltip("Start position for the ray.")]
		public CATargetPosition start;
		[Tooltip("End position for the ray.")]
		public CATargetPosition end;
		[Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
		public IntegerValue areaMask = new IntegerValue(-1);
		[Tooltip("If multiple rays are cast, how many must pass the test.")]
		public EvaluationRequirement evaluationRequirement;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			int total = 0;
			int success = 0;

			int mask = areaMask.GetValue(context);
			// Each Raycast writes the hit details here, but they are never read; only the returned
			// bool decides a pair.
			NavMeshHit hit = new NavMeshHit();

			start.WithPositions(context, svect =>
			{
				end.WithPositions(context, evect =>
				{
					total++;
					// NavMesh.Raycast returns true when the line is blocked, so a false return
					// marks an unobstructed pair.
					if (!NavMesh.Raycast(svect, evect, out hit, mask))
					{
						success++;
					}
				});

			});

			return Deferred.Succeed(EvaluationUtilities.Evaluate(evaluationRequirement, success, total));
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("start"));
			results.AddRange(ValidateField("end"));
			results.AddRange(ValidateField("areaMask"));
			return results;
		}
	}
}
