/*
 * Debug message levels with explicit values, from Normal at 0 up to Error at 2.
 */
namespace EldeVia.CAT {
	public enum DebugTypes {
		Normal = 0,
		Warning = 1,
		Error = 2
	}
}
