/*
 * Measures NavMesh path lengths between every start position and every end position and compares
 * each length against a threshold. DoCheck resolves the mask, threshold, range and flag once,
 * before the loops. Each start/end pair counts as one trial, and each complete path that passes
 * the comparison counts as a success. Both counts go with evaluationRequirement to
 * EvaluationUtilities.Evaluate, whose answer is the result. Validate checks each field except
 * evaluationRequirement.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.AI;

namespace EldeVia.CAT
{
	[CATegory("Condition/Spatial"),
	CATDescription(
		"Calculates a path along the NavMesh and compares the total distance of the path to the passed in value.",
		 "start: Start position for the path.",
		 "end: End position for the path.",
		 "areaMask: Defines which NavMesh areas are allowed. Defaults to all.",
		 "comparisonType: What comparison to use.",
		 "useDistanceBetweenPoints: If enabled, the direct distance between the start and end points will be added to compareTo when checking the path distance.",
		 "compareTo: The number to compare the path distance to.",
		 "range: If comparisonType is range, this field is used as the range.",
		 "evaluationRequirement: if multiple rays are cast, how many must pass the test.")]
	public class NavMeshPathDistanceCondition : CATCondition
	{
		[Tooltip("Start position for the ray.")]
		public CATargetPosition start;
		[Tooltip("End position for the ray.")]
		public CATargetPosition end;
		[Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
		public IntegerValue areaMask = new IntegerValue(-1);
		[Tooltip("What comparison to use.")]
		public ComparisonType comparisonType;
		[Tooltip("If enabled, the direct distance between the start and end points will be added to compareTo when checking the path distance.")]
		public BoolValue useDistanceBetweenPoints;
		[Tooltip("The number to compare the path distance to.")]
		public FloatValue compareTo;
		[Tooltip("If comparisonType is range, this field is used as the range.")]
		public FloatValue range;
		[Tooltip("If multiple rays are cast, how many must pass the test.")]
		public EvaluationRequirement evaluationRequirement;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			int total = 0;
			int success = 0;

			// The default of -1 sets every mask bit, so every area is allowed.
			int mask = areaMask.GetValue(context);
			// One NavMeshPath is reused for all pairs; CalculatePath overwrites it for each pair,
			// and its corners are read before the next pair runs.
			NavMeshPath path = new NavMeshPath();
			float comp = compareTo.GetValue(context);
			float rng = range.GetValue(context);
			bool useDist = useDistanceBetweenPoints.GetValue(context);

			start.WithPositions(context, svect =>
			{
				end.WithPositions(context, evect =>
				{
					// Every pair counts toward total even when no complete path is found, so an
					// unreachable pair counts as a failure.
					total++;
					if (NavMesh.CalculatePath(svect, evect, mask, path) && path.status == NavMeshPathStatus.PathComplete)
					{
						float distance = 0;
						var corners = path.corners;
						// Path length is the sum of the segments between consecutive corners:
						// corners (0,0,0), (3,0,0) and (3,4,0) give 3 + 4 = 7. A path with a
						// single corner has length 0.
						for(int i = 1; i < corners.Length; i++)
						{
							distance += (corners[i] - corners[i - 1]).magnitude;
						}

						float compareValue = comp;
						if (useDist)
						{
							// With the flag on, the straight-line distance is added to the
							// threshold, making compareTo an allowance over the direct distance.
							// For start and end points 5 apart and a compareTo of 2, the path
							// length is compared against 7.
							compareValue += (svect - evect).magnitude;
						}

						if (ComparisonUtilities.Compare(comparisonType, distance, compareValue, rng))
						{
							success++;
						}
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
			results.AddRange(ValidateField("comparisonType"));
			results.AddRange(ValidateField("useDistanceBetweenPoints"));
			results.AddRange(ValidateField("compareTo"));
			results.AddRange(ValidateField("range"));
			return results;
		}
	}
}
