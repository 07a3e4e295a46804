/*
 * Names the three coordinate axes: X, Y and Z.
 */
namespace EldeVia.CAT {
	public enum Axis {
		X,
		Y,
		Z
	}
}
