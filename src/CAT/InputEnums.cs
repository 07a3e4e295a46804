/*
 * Enumerations for input and UI: device classes, button states, input event kinds, mouse buttons,
 * object comparisons, screen names, owner settings for scriptable objects and validation
 * severities.
 */
using System;

namespace EldeVia.CAT {
	public enum DeviceType {
		Mobile,
		Desktop,
		Console,
		Browser
	}
	
	public enum InputButtonState {
		Down,
		Up,
		Unset
	}
	
	public enum InputEventType {
		OnCameraPan,
		OnCameraTilt,
		OnCameraZoom,
		OnJump,
		OnRun,
		OnStrafe,
		OnTurn,
		OnWalk
	}
	
	public enum MouseButton {
		Left,
		Right,
		Middle,
		Any
	}
	
	public enum ObjectComparisonType {
		IsNull,
		Equal,
		NotEqual,
		In,
		NotIn
	}
	
	/// <summary>
	/// None is fixed at 0, so a default ScreenName is None and the other members count up from 1.
	/// </summary>
	public enum ScreenName { 
		None = 0,
		MainMenu, 
		Settings, 
		Map, 
		Lose, 
		Win,
		Credits,
		Title,
		IAPPromo,
		CrossPromo,
		FeaturePromo,
		Hint,
		Pause,
		Inventory,
		Leaderboard,
		Achievements,
		Lobby
	};
	
	public enum ScriptableObjectOwnerSetting {
		AnimatorGameObject,
		None,
		Player,
		Named,
		Tagged
	}
	
	public enum ValidationResultType {
		Warning,
		Error
	}
}
