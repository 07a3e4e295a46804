// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		WSAPlayerX86 = 18,
		WSAPlayerX64 = 19,
		WSAPlayerARM = 20,
		TizenPlayer = 23,
		PSP2 = 24,
		PS4 = 25,
		PSM = 26,
		XboxOne = 27,
		WiiU = 30,
		tvOS = 31,
		Switch = 32
	}

	/// <summary>
	/// The running player as the host sets it: data folders under StandIn.DataPath, the platform
	/// StandIn.Platform; Quit and OpenURL are recorded (StandIn.QuitRequested, StandIn.OpenedUrls).
	/// </summary>
	public static class Application
	{
		/// <summary>StandIn.DataPath: where the game keeps its files (and PlayerPrefs).</summary>
		public static string persistentDataPath { get { return StandIn.DataPath; } }

		public static bool isPlaying { get { return true; } }

		public static RuntimePlatform platform { get { return StandIn.Platform; } }

		/// <summary>Records the request (StandIn.QuitRequested) and saves PlayerPrefs; the host decides to stop.</summary>
		public static void Quit()
		{
			StandIn.s_QuitRequested = true;
			PlayerPrefs.Flush();
		}

		/// <summary>Records the address in StandIn.OpenedUrls; nothing is opened.</summary>
		public static void OpenURL(string url)
		{
			StandIn.s_OpenedUrls.Add(url);
		}

		[Obsolete("Use SceneManager.LoadScene")]
		public static void LoadLevel(int index) { SceneManager.LoadScene(index, LoadSceneMode.Single); }	}
}
