/*
 * A condition on a Vector3 value. Equal and NotEqual compare the two vectors directly. Magnitude,
 * DotProduct and Distance reduce them to one float, which is then tested against scalar using
 * scalarComparison. Every outcome is returned at once through Deferred.Succeed, and newTargets is
 * left untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
	[CATegory("Condition/Values")]
	[CATDescription("Evaluates two vectors and runs if the comparison type is met.",
		"targetValue: The targeted vector to compare.",
		"comparisonType: How you want to compare the vectors.",
		"comparisonValue: The vector that will be compared against.",
		"caseSensitive: Should the vector comparison be case sensitive?",
		"trimWhiteSpace: Should whitespace be trimmed at the start and end?")]
	public class Vector3ValueCondition : CATCondition
	{
		[Tooltip("How you want to compare the vectors.")]
		public VectorComparisonType comparisonType;

		/// <summary>
		/// FormerlySerializedAs lets data saved under the older field name still load into this
		/// field.
		/// </summary>
		[Tooltip("The vector that will be compared against.")]
		[FormerlySerializedAs("compairson")]
		public Values.Vector3Value comparisonValue;

		[Tooltip("Comparison for magnitude, dot product, and distance.")]
		public ComparisonType scalarComparison;

		[Tooltip("Used for scalar comparison")]
		public Values.FloatValue scalar;

		[Tooltip("Range used for scalar comparison")]
		public Values.FloatValue range;

		[Tooltip("The targeted vector to compare.")]
		[FormerlySerializedAs("target")]
		public Values.Vector3Value targetValue = new Values.Vector3Value (CATargetType.Owner);

		public override List<ValidationResult> Validate ()
		{
			List<ValidationResult> validation = base.Validate ();

			validation.AddRange (ValidateField ("targetValue"));
			validation.AddRange (ValidateField ("comparisonValue"));
			validation.AddRange (ValidateField ("scalar"));
			validation.AddRange (ValidateField ("range"));

			return validation;
		}

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			Vector3 target = targetValue.GetValue (context);
			Vector3 comparison = comparisonValue.GetValue (context);

			// This stays 0 for any vector comparison kind without a case, and that 0 still goes
			// through the scalar comparison below.
			float value = 0;
			switch (comparisonType) {
				case VectorComparisonType.Equal:
					// Uses Unity's Vector3 ==, which treats vectors that differ by only a tiny
					// amount as equal.
					return Deferred.Succeed (target == comparison);
				case VectorComparisonType.NotEqual:
					return Deferred.Succeed (target != comparison);
				case VectorComparisonType.Magnitude:
					// Magnitude uses only the target vector; comparisonValue is ignored.
					value = target.magnitude;
					break;
				case VectorComparisonType.DotProduct:
					value = Vector3.Dot (target, comparison);
					break;
				case VectorComparisonType.Distance:
					// For example, target (0,0,0) and comparison (3,4,0) give 5.
					value = (comparison - target).magnitude;
					break;
			}

			float baseValue = scalar.GetValue (context);
			float valueRange = range.GetValue (context);

			switch (scalarComparison) {
				case ComparisonType.Equal:
					// This is exact float equality with no tolerance; InRange allows one.
					return Deferred.Succeed (baseValue == value);
				case ComparisonType.NotEqual:
					return Deferred.Succeed (!(baseValue == value));
				case ComparisonType.GreaterThan:
					return Deferred.Succeed (value > baseValue);
				case ComparisonType.GreaterThanOrEqualTo:
					return Deferred.Succeed (value >= baseValue);
				case ComparisonType.LessThan:
					return Deferred.Succeed (value < baseValue);
				case ComparisonType.LessThanOrEqualTo:
					return Deferred.Succeed (value <= baseValue);
				case ComparisonType.InRange:
					// The range is inclusive. Using the distance of 5 above, a scalar of 5.5 with
					// range 0.5 passes.
					return Deferred.Succeed (Mathf.Abs (value - baseValue) <= valueRange);
			}
			// Reached only for a scalarComparison with no case above; it logs a warning and fails.
			Debug.LogWarning ("Invalid comparison type!", gameObject);
			return Deferred.Succeed (false);
		}
	}
}
