// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Immediate-mode GUI: OnGUI runs once a frame, after LateUpdate, on the running
	/// behaviours that have it. Nothing is drawn; a button reports a press that the host made by its
	/// label (StandIn.PressGUIButton) for the next frame.</summary>
	public static class GUI
	{
		public static Color backgroundColor { get; set; }

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void HookIntoFrames()
		{
			StandIn.AfterLateUpdateHook += RunOnGUI;
			StandIn.Resetting += () =>
			{
				backgroundColor = Color.white;
				StandIn.s_GUIPresses.Clear();
			};
			backgroundColor = Color.white;
		}

		static void RunOnGUI()
		{
			foreach (Object o in Engine.FindObjects(typeof(MonoBehaviour), false))
			{
				MonoBehaviour b = (MonoBehaviour)o;
				if (!b.m_Started || !Engine.IsEnabled(b)) continue;
				MethodInfo onGUI = Engine.FindMessage(b.GetType(), "OnGUI");
				if (onGUI != null) Engine.Call(b, onGUI);
			}
			StandIn.s_GUIPresses.Clear();
		}

		/// <summary>True when the host pressed the button of that label for this frame.</summary>
		internal static bool Pressed(string label)
		{
			return StandIn.s_GUIPresses.Contains(label);
		}
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		readonly GUIStyleState m_Normal = new GUIStyleState();

		public int fontSize { get; set; }

		public GUIStyleState normal { get { return m_Normal; } }
	}

	/// <summary>A size asked of a layout element (nothing is laid out).</summary>
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUILayout
	{
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

		/// <summary>True in the OnGUI of the frame that the host pressed this label for.</summary>
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.Pressed(text);
		}
	}

	public static partial class StandIn
	{
		internal static readonly HashSet<string> s_GUIPresses = new HashSet<string>();

		/// <summary>Presses the IMGUI button of that label: in the next frame's OnGUI, GUILayout.Button
		/// with this label returns true.</summary>
		public static void PressGUIButton(string label)
		{
			s_GUIPresses.Add(label);
		}
	}
}
