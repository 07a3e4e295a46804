/*
 * Overrides Unity's legacy Input axes and buttons with values set from code, falling back to the
 * real Input for any name without an override. Faked presses and releases are stored as the frame
 * number on which they were set and are reported as down or up edges on the following frame.
 * SetButton also writes the axis of the same name as 1 or 0, and UnsetButton removes both,
 * recording an edge when the real state differs from the removed override. All state is static and
 * shared by every caller.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	internal static class InputWrapper
	{
		private static Dictionary<string, float> axisValues = new Dictionary<string, float>();
		private static Dictionary<string, bool> buttonValues = new Dictionary<string,bool>();
		/// <summary>
		/// Frame numbers of the last faked press and release per button name.
		/// </summary>
		private static Dictionary<string, int> buttonDown = new Dictionary<string, int>();
		private static Dictionary<string, int> buttonUp = new Dictionary<string, int>();

		public static float GetAxis(string name)
		{
			if (axisValues.ContainsKey(name)) {
				return axisValues[name];
			}

			return Input.GetAxis(name);
		}
		public static void SetAxis(string name, float value)
		{
			axisValues[name] = value;
		}
		public static void UnsetAxis(string name)
		{
			if (axisValues.ContainsKey(name)) {
				axisValues.Remove(name);
			}
		}
		public static bool GetButton(string name)
		{
			if (buttonValues.ContainsKey(name)) {
				return buttonValues[name];
			}

			return Input.GetButton(name);
		}

		public static void SetButton(string name, bool value)
		{
			// Read before the overwrite, so the comparison below is against the previous effective
			// state, real or faked.
			bool wasPressed = GetButton(name);
			buttonValues[name] = value;
			axisValues[name] = value ? 1f : 0f;
			// A press or release is recorded only when it differs from the current button state, so a
			// fake press over a held button adds no down edge.
			if (value && !wasPressed) {
				buttonDown[name] = Time.frameCount;
			} else if (!value && wasPressed) {
				buttonUp[name] = Time.frameCount;
			}
		}
		public static void UnsetButton(string name)
		{
			bool wasDown = false;
			bool wasUp = false;

			if (axisValues.ContainsKey(name)) {
				axisValues.Remove(name);
			}
			if (buttonValues.ContainsKey(name)) {
				bool fakeValue = buttonValues[name];
				bool realValue = Input.GetButton(name);
				buttonValues.Remove(name);

				// Removing a held fake press while the real button is up counts as a release, and
				// the reverse as a press, both stamped with the current frame.
				if (fakeValue && !realValue) {
					wasDown = true;
				}
				if (!fakeValue && realValue) {
					wasUp = true;
				}
			}
			if (buttonUp.ContainsKey(name)) {
				buttonUp.Remove(name);
			}
			if (buttonDown.ContainsKey(name)) {
				buttonDown.Remove(name);
			}
			if (wasDown) {
				buttonUp[name] = Time.frameCount;
			}
			if (wasUp) {
				buttonDown[name] = Time.frameCount;	
			}
		}
		public static bool GetButtonUp(string name)
		{
			if (buttonUp.ContainsKey(name)) {
				// An edge counts only on the next frame: recorded at frame 100, it is reported at
				// frame 101 and nowhere else; other frames fall back to Input.
				if (buttonUp[name] == Time.frameCount - 1) {
					return true;
				}
			}

			return Input.GetButtonUp(name);
		}
		public static bool GetButtonDown(string name)
		{
			if (buttonDown.ContainsKey(name)) {
				if (buttonDown[name] == Time.frameCount - 1) {
					return true;
				}
			}

			return Input.GetButtonDown(name);
		}
	}
}
