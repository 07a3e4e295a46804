/*
 * Comparison operators for numbers and vectors, and how many checks must pass in an evaluation.
 */
namespace EldeVia.CAT {
	public enum ComparisonType {
		Equal,
		NotEqual,
		GreaterThan,
		LessThan,
		InRange,
		None,
		GreaterThanOrEqualTo,
		LessThanOrEqualTo
	}
	
	public enum EvaluationRequirement {
		None,
		One,
		Any,
		All
	}
	
	public enum VectorComparisonType {
		Equal,
		NotEqual,
		Magnitude,
		DotProduct,
		Distance
	}
}
