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
		static int s_TargetFrameRate = -1;

		/// <summary>StandIn.DataPath: where the game keeps its files (and PlayerPrefs).</summary>
		public static string persistentDataPath { get { return StandIn.DataPath; } }

		/// <summary>StandIn.DataPath/Data (not made on disk unless something writes there).</summary>
		public static string dataPath { get { return Path.Combine(StandIn.DataPath, "Data"); } }

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static bool isPlaying { get { return true; } }

		public static bool isEditor { get { return false; } }

		public static RuntimePlatform platform { get { return StandIn.Platform; } }

		public static string version { get { return "1.0"; } }

		public static int targetFrameRate
		{
			get { return s_TargetFrameRate; }
			set { s_TargetFrameRate = value; }
		}

		public static bool runInBackground { get; set; }

		/// <summary>Records the request (StandIn.QuitRequested) and saves PlayerPrefs; the host decides to stop.</summary>
		public static void Quit()
		{
			StandIn.s_QuitRequested = true;
			PlayerPrefs.Flush();
		}

		public static void Quit(int exitCode) { Quit(); }

		/// <summary>Records the address in StandIn.OpenedUrls; nothing is opened.</summary>
		public static void OpenURL(string url)
		{
			StandIn.s_OpenedUrls.Add(url);
		}

		[Obsolete("Use SceneManager.LoadScene")]
		public static void LoadLevel(int index) { SceneManager.LoadScene(index, LoadSceneMode.Single); }

		[Obsolete("Use SceneManager.LoadScene")]
		public static void LoadLevel(string name) { SceneManager.LoadScene(name, LoadSceneMode.Single); }

		[Obsolete("Use SceneManager to determine what scenes have been loaded")]
		public static int loadedLevel { get { return SceneManager.GetActiveScene().buildIndex; } }

		[Obsolete("Use SceneManager to determine what scenes have been loaded")]
		public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }

		internal static void Reset()
		{
			s_TargetFrameRate = -1;
			runInBackground = false;
		}
	}
}
