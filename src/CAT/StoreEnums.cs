/*
 * Store enumerations: soft or premium acquisition and store, and the styles for displaying dates.
 */
namespace EldeVia.CAT {
	public enum AcquisitionType {
		Soft,
		Premium
	}
	
	public enum DateDisplayType {
		Normal,
		Formatted,
		Delta
	}
	
	public enum StoreType {
		Soft,
		Premium
	}
}
