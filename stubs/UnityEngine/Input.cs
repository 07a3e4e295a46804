// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Input as the host sets it through StandIn (SetKey, SetButton, SetAxis, SetMousePosition,
	/// SetMouseButton): what is set applies from the next frame on; Down/Up are true in the frame in
	/// which the state changed. Buttons and axes are the host's names (no input manager): a name never
	/// set reads as released / 0. GetAxis is not smoothed.
	/// </summary>
	public static class Input
	{
		static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Previous = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Next = new HashSet<KeyCode>();

		static HashSet<string> s_Buttons = new HashSet<string>();
		static HashSet<string> s_PreviousButtons = new HashSet<string>();
		static readonly HashSet<string> s_NextButtons = new HashSet<string>();

		static Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static readonly Dictionary<string, float> s_NextAxes = new Dictionary<string, float>();

		static Vector3 s_MousePosition;
		static Vector3 s_NextMousePosition;

		// ------------------------------------------------------------------ keys

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Held.Contains(key) && !s_Previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_Held.Contains(key) && s_Previous.Contains(key); }

		/// <summary>Any key or mouse button held.</summary>
		public static bool anyKey { get { return s_Held.Count > 0; } }

		// ------------------------------------------------------------------ buttons and axes

		public static bool GetButton(string buttonName) { return s_Buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_Buttons.Contains(buttonName) && !s_PreviousButtons.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return !s_Buttons.Contains(buttonName) && s_PreviousButtons.Contains(buttonName); }

		public static float GetAxis(string axisName)
		{
			float v;
			return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		// ------------------------------------------------------------------ mouse

		public static Vector3 mousePosition { get { return s_MousePosition; } }

		public static bool GetMouseButton(int button) { return GetKey(MouseKey(button)); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }

		internal static KeyCode MouseKey(int button)
		{
			if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index " + button + ".");
			return (KeyCode)((int)KeyCode.Mouse0 + button);
		}

		// ------------------------------------------------------------------ the host's side

		internal static void SetKey(KeyCode key, bool down)
		{
			if (down) s_Next.Add(key); else s_Next.Remove(key);
		}

		internal static void SetButton(string name, bool down)
		{
			if (name == null) throw new ArgumentNullException("name");
			if (down) s_NextButtons.Add(name); else s_NextButtons.Remove(name);
		}

		internal static void SetAxis(string name, float value)
		{
			if (name == null) throw new ArgumentNullException("name");
			s_NextAxes[name] = value;
		}

		internal static void SetMousePosition(Vector3 position) { s_NextMousePosition = position; }

		/// <summary>The state set by the host becomes this frame's; last frame's is kept for Down/Up.</summary>
		internal static void BeginFrame()
		{
			s_Previous = s_Held;
			s_Held = new HashSet<KeyCode>(s_Next);
			s_PreviousButtons = s_Buttons;
			s_Buttons = new HashSet<string>(s_NextButtons);
			s_Axes = new Dictionary<string, float>(s_NextAxes);
			s_MousePosition = s_NextMousePosition;
		}

		internal static void Reset()
		{
			s_Held = new HashSet<KeyCode>();
			s_Previous = new HashSet<KeyCode>();
			s_Next.Clear();
			s_Buttons = new HashSet<string>();
			s_PreviousButtons = new HashSet<string>();
			s_NextButtons.Clear();
			s_Axes = new Dictionary<string, float>();
			s_NextAxes.Clear();
			s_MousePosition = Vector3.zero;
			s_NextMousePosition = Vector3.zero;
		}
	}
}
