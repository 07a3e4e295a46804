/*
 * Enumerations for data-bound animation modes and for the operators that combine colors.
 */
namespace EldeVia.CAT {
	public enum DataBindAnimationType {
		None,
		Duration,
		Speed
	}
	
	public enum ColorOperator {
		Add,
		Subtract,
		Multiply,
		Divide,
		Average,
		Invert,
		Darken,
		Lighten,
		Transparent,
		Opaque
	}
}
