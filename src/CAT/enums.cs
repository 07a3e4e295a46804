/*
 * Enumerations for swipe directions, movement modes, paging direction and mode, press phases and
 * the UI toggle state to match.
 */
namespace EldeVia.CAT {
	public enum SwipeDirection {
		Up,
		Down,
		Left,
		Right
	}
	
	public enum MovementType {
		Duration,
		Speed,
		Continuous
	}
	
	public enum PageDirection {
		Previous,
		Next,
		Custom
	}
	
	public enum PageMode {
		None,
		Paginated,
		InfiniteScroll
	}
	
	public enum PressType {
		Down,
		Up
	}
	
	public enum UIToggleState {
		Either,
		ToggleOff,
		ToggleOn
	}
}
