/*
 * String enumerations: where storage keys come from, string comparisons and string edit
 * operations.
 */
namespace EldeVia.CAT {
	public enum StorageKeyType {
		ClassName,
		InstanceName
	}
	
	public enum StringComparisonType {
		Same,
		Different,
		Contains
	}
	
	public enum StringOperation {
		Append,
		Prepend,
		Clear,
		Replace,
		ToLowerCase,
		ToUpperCase,
		Swap
	}
}
