/*
 * Whether a mouse interaction counts anywhere, only over UI, or only away from it.
 */
namespace EldeVia.CAT {
	public enum MouseUIInteractionType {
		Any,
		OnlyOverUI,
		NotOverUI
	}
}
