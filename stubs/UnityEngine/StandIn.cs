// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// The host's side of the stand-in engine (not Unity's API): tests, the example and anyone trying a
	/// job drive the engine through it.
	///
	/// A frame (Step) runs: input and time of the frame; scene loads; Start of the behaviours not yet
	/// started; the fixed steps that the frame's time has reached (FixedUpdate, then coroutines waiting
	/// for WaitForFixedUpdate); Update; coroutines resuming (null,
	/// WaitForSeconds, nested ones, custom waits, AsyncOperation); LateUpdate; WaitForEndOfFrame
	/// coroutines; then the Destroys that are due. Awake and OnEnable run when a component is added to
	/// an active object, or when its object becomes active.
	/// </summary>
	public static partial class StandIn
	{
		/// <summary>The delta time a frame takes when none is given: 1/60 s.</summary>
		public const float DefaultDeltaTime = 1f / 60f;

		static string s_DataPath;
		static bool s_DataPathIsOurs;
		internal static bool s_QuitRequested;
		internal static readonly List<string> s_OpenedUrls = new List<string>();
		static RuntimePlatform s_Platform = RuntimePlatform.LinuxPlayer;

		static StandIn()
		{
			// The temporary data folder made by default does not outlive the process.
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => DropDataFolder();
		}

		// Hooks for other parts of the stand-in (physics, UI events, ...), kept across Reset.
		internal static event Action Resetting;
		// Subscribe from a static constructor or a [ModuleInitializer]; raised after FixedUpdate (physics),
		// before Update (input/UI events) and after LateUpdate.
		internal static event Action FixedStepHook;
		internal static event Action BeforeUpdateHook;
		internal static event Action AfterLateUpdateHook;

		internal static void RaiseFixedStep() { RaiseHook(FixedStepHook); }
		internal static void RaiseBeforeUpdate() { RaiseHook(BeforeUpdateHook); }
		internal static void RaiseAfterLateUpdate() { RaiseHook(AfterLateUpdateHook); }

		internal static void RaiseHook(Action hook)
		{
			if (hook == null) return;
			foreach (Action a in hook.GetInvocationList())
			{
				try { a(); } catch (Exception e) { Engine.LogException(e, null); }
			}
		}

		// ------------------------------------------------------------------ running

		/// <summary>Destroys every object (sending OnApplicationQuit, OnDisable, OnDestroy), and resets scenes
		/// (one empty scene, no build list), time, input, the scene events and the stand-in's statics.
		/// By default a fresh data folder is taken (PlayerPrefs start empty); with keepData the folder is
		/// kept and pending PlayerPrefs are saved to it, so the next run reads them again.</summary>
		public static void Reset(bool keepData = false)
		{
			if (Engine.InFrame) throw new InvalidOperationException("StandIn.Reset was called from inside a frame.");
			Engine.SendApplicationQuit();
			Engine.DestroyEverything();
			UnityEngine.SceneManagement.SceneManager.ClearEvents();
			SceneRegistry.Reset();
			Time.Reset();
			Input.Reset();
			Random.ResetStandIn();
			if (keepData)
			{
				PlayerPrefs.Flush();
				PlayerPrefs.Forget();
			}
			else
			{
				PlayerPrefs.Forget();
				DropDataFolder();
			}
			s_QuitRequested = false;
			s_OpenedUrls.Clear();
			s_Platform = RuntimePlatform.LinuxPlayer;
			RaiseHook(Resetting);
		}

		/// <summary>Runs one frame of deltaTime seconds (scaled by Time.timeScale for the game clock).</summary>
		public static void Step(float deltaTime = DefaultDeltaTime)
		{
			Engine.RunFrame(deltaTime);
		}

		public static void RunFrames(int frames, float deltaTime = DefaultDeltaTime)
		{
			for (int i = 0; i < frames; i++) Step(deltaTime);
		}

		/// <summary>Runs frames of deltaTime until at least that many seconds of unscaled time have passed.</summary>
		public static void RunSeconds(float seconds, float deltaTime = DefaultDeltaTime)
		{
			if (deltaTime <= 0f) throw new ArgumentOutOfRangeException("deltaTime");
			int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
			RunFrames(frames, deltaTime);
		}

		/// <summary>Runs frames until the condition holds (checked before the first frame and after each);
		/// false when maxFrames frames ran without it.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames, float deltaTime = DefaultDeltaTime)
		{
			if (condition == null) throw new ArgumentNullException("condition");
			if (condition()) return true;
			for (int i = 0; i < maxFrames; i++)
			{
				Step(deltaTime);
				if (condition()) return true;
			}
			return false;
		}

		// ------------------------------------------------------------------ input of the next frames

		public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }

		public static void SetButton(string name, bool down) { Input.SetButton(name, down); }

		public static void SetAxis(string name, float value) { Input.SetAxis(name, value); }

		public static void SetMousePosition(Vector3 position) { Input.SetMousePosition(position); }

		/// <summary>Mouse button 0 (left), 1 (right), 2 (middle); the same as KeyCode.Mouse0 + button.</summary>
		public static void SetMouseButton(int button, bool down) { Input.SetKey(Input.MouseKey(button), down); }

		// ------------------------------------------------------------------ scenes, prefabs

		/// <summary>Names the scenes of the build, in build-index order (names, or paths such as
		/// "Assets/Scenes/Town.unity"). Before any load, the scene the host is in becomes the first of them.</summary>
		public static void SetBuildScenes(params string[] names) { SceneRegistry.SetBuildScenes(names); }

		/// <summary>A new GameObject kept out of every scene, like a prefab asset: its components get their
		/// serialized fields set up but no messages (activeInHierarchy is false); Instantiate makes live copies.
		/// Children parented under it are held there too.</summary>
		public static GameObject NewPrefab(string name)
		{
			return new GameObject(name, typeof(Transform), SceneRegistry.PrefabHolder);
		}

		/// <summary>Moves a root GameObject out of its scene into the prefab holder (OnDisable is sent if it was active).</summary>
		public static void MakePrefab(GameObject go)
		{
			if (go == null) throw new ArgumentNullException("go");
			if (go.m_Transform.m_Parent != null) throw new ArgumentException("Only a root GameObject can become a prefab.");
			bool was = go.activeInHierarchy;
			SceneRegistry.MoveRootToScene(go, SceneRegistry.PrefabHolder);
			Engine.ApplyActivation(go, was);
		}

		// ------------------------------------------------------------------ screen, asset bundles

		/// <summary>The screen's size in pixels (Screen.width/height, the cameras' view; default 1920 x 1080).</summary>
		public static void SetScreen(int width, int height) { Screen.SetSize(width, height); }

		/// <summary>What Screen.resolutions lists (default 1280 x 720 and 1920 x 1080 at 60 Hz).</summary>
		public static void SetScreenResolutions(params Resolution[] resolutions) { Screen.SetResolutions(resolutions); }

		/// <summary>Writes an asset bundle file of the stand-in's format (see AssetBundle.cs): the assets by name
		/// and type (a GameObject or Component type is a prefab), and scene paths. The bundle is named after the file.</summary>
		public static void WriteAssetBundle(string path, IEnumerable<KeyValuePair<string, Type>> assets, IEnumerable<string> scenes = null)
		{
			if (path == null) throw new ArgumentNullException("path");
			File.WriteAllText(path, AssetBundle.Write(Path.GetFileName(path), assets, scenes), new System.Text.UTF8Encoding(false));
		}

		// ------------------------------------------------------------------ application

		/// <summary>The folder of Application.persistentDataPath and of PlayerPrefs' file. Default: a fresh
		/// temporary folder (made on first use, deleted by the next Reset without keepData).</summary>
		public static string DataPath
		{
			get
			{
				if (s_DataPath == null)
				{
					s_DataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Guid.NewGuid().ToString("N"));
					s_DataPathIsOurs = true;
				}
				Directory.CreateDirectory(s_DataPath);
				return s_DataPath;
			}
			set
			{
				if (string.IsNullOrEmpty(value)) throw new ArgumentException("DataPath needs a folder.");
				PlayerPrefs.Flush();
				PlayerPrefs.Forget();
				if (s_DataPathIsOurs) DropDataFolder();
				s_DataPath = Path.GetFullPath(value);
				s_DataPathIsOurs = false;
				Directory.CreateDirectory(s_DataPath);
			}
		}

		static void DropDataFolder()
		{
			if (s_DataPath != null && s_DataPathIsOurs)
			{
				try { Directory.Delete(s_DataPath, true); } catch (Exception) { }
			}
			s_DataPath = null;
			s_DataPathIsOurs = false;
		}

		/// <summary>What Application.platform reports (default LinuxPlayer; Reset restores it).</summary>
		public static RuntimePlatform Platform
		{
			get { return s_Platform; }
			set { s_Platform = value; }
		}

		/// <summary>The addresses given to Application.OpenURL since the last Reset.</summary>
		public static IList<string> OpenedUrls { get { return s_OpenedUrls.AsReadOnly(); } }

		/// <summary>True once Application.Quit was called (since the last Reset).</summary>
		public static bool QuitRequested { get { return s_QuitRequested; } }
	}
}
