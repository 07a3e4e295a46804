// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	/// <summary>A handle on a scene; the default value is an invalid scene.</summary>
	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		internal SceneData Data { get { return SceneRegistry.Get(m_Handle); } }

		public string name { get { SceneData d = Data; return d == null ? null : d.name; } }

		public int buildIndex { get { SceneData d = Data; return d == null ? -1 : d.buildIndex; } }

		public bool IsValid() { SceneData d = Data; return d != null && d.valid; }

		public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object other) { return other is Scene && Equals((Scene)other); }
		public override int GetHashCode() { return m_Handle; }
		public override string ToString() { return name ?? "(invalid scene)"; }
	}

	/// <summary>
	/// Scenes of the build list named by StandIn.SetBuildScenes, and by name or path the scenes of the
	/// loaded asset bundles (build index -1). A single load (by name, path or build index)
	/// makes the new scene the active one, an additive load leaves it; a single load first unloads the other scenes, destroying
	/// their root objects (those moved by DontDestroyOnLoad stay). LoadScene takes effect at the start
	/// of the next frame; LoadSceneAsync progresses over the next frames (0.45, then 0.9 and, when
	/// allowSceneActivation is true, done), one operation at a time, in order. No content is loaded:
	/// a new scene starts empty.
	/// </summary>
	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static int sceneCount { get { return SceneRegistry.s_Loaded.Count; } }

		public static int sceneCountInBuildSettings { get { return SceneRegistry.s_Build.Count; } }

		public static Scene GetActiveScene() { return new Scene(SceneRegistry.ActiveSceneData.handle); }

		public static Scene GetSceneAt(int index)
		{
			if (index < 0 || index >= SceneRegistry.s_Loaded.Count) throw new ArgumentException("Invalid scene index: " + index);
			return new Scene(SceneRegistry.s_Loaded[index].handle);
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData d in SceneRegistry.s_Loaded)
				if (SceneRegistry.Matches(d.name, d.path, name)) return new Scene(d.handle);
			return default(Scene);
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (SceneData d in SceneRegistry.s_Loaded)
				if (d.buildIndex == buildIndex && buildIndex >= 0) return new Scene(d.handle);
			return default(Scene);
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			SceneRegistry.EnqueueNamed(sceneName, mode, true);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= SceneRegistry.s_Build.Count) { SceneRegistry.ReportMissing("#" + sceneBuildIndex); return; }
			SceneRegistry.Enqueue(sceneBuildIndex, mode, true);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return SceneRegistry.EnqueueNamed(sceneName, mode, false);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= SceneRegistry.s_Build.Count) { SceneRegistry.ReportMissing("#" + sceneBuildIndex); return null; }
			return SceneRegistry.Enqueue(sceneBuildIndex, mode, false);
		}

		/// <summary>Unloads a loaded scene over the next frames. An invalid or not loaded scene throws
		/// ArgumentException; the last loaded scene cannot be unloaded (logged, null returned).</summary>
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			SceneData d = scene.Data;
			if (d == null || !d.valid || !d.loaded || !SceneRegistry.s_Loaded.Contains(d))
				throw new ArgumentException("Scene to unload is invalid");
			return SceneRegistry.EnqueueUnload(d);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			return UnloadSceneAsync(GetSceneByName(sceneName));
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
		{
			return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
		}

		internal static void RaiseLoaded(Scene s, LoadSceneMode mode)
		{
			Action<Scene, LoadSceneMode> h = sceneLoaded;
			if (h == null) return;
			foreach (Action<Scene, LoadSceneMode> d in h.GetInvocationList())
			{
				try { d(s, mode); } catch (Exception e) { Engine.LogException(e, null); }
			}
		}

		internal static void ClearEvents()
		{
			sceneLoaded = null;
		}
	}

	public static class SceneUtility
	{
		/// <summary>The path of the build scene at that index ("Assets/Scenes/Name.unity" for a plain name); "" when out of range.</summary>
		public static string GetScenePathByBuildIndex(int buildIndex)
		{
			if (buildIndex < 0 || buildIndex >= SceneRegistry.s_Build.Count) return "";
			return SceneRegistry.s_Build[buildIndex].path;
		}
	}
}

namespace UnityEngine
{
	/// <summary>An operation that finishes over frames (scene loads and unloads).</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		Action<AsyncOperation> m_Completed;

		public AsyncOperation()
		{
			allowSceneActivation = true;
		}

		public bool isDone { get { return m_IsDone; } }

		public float progress { get { return m_Progress; } }

		/// <summary>While false, a scene load stops at progress 0.9 and is not done.</summary>
		public bool allowSceneActivation { get; set; }

		/// <summary>Raised when the operation is done; a handler added after that is called at once.</summary>
		public event Action<AsyncOperation> completed
		{
			add
			{
				if (m_IsDone)
				{
					if (value != null) value(this);
					return;
				}
				m_Completed += value;
			}
			remove { m_Completed -= value; }
		}

		internal void Complete()
		{
			m_IsDone = true;
			m_Progress = 1f;
			Action<AsyncOperation> h = m_Completed;
			m_Completed = null;
			if (h == null) return;
			foreach (Action<AsyncOperation> d in h.GetInvocationList())
			{
				try { d(this); } catch (Exception e) { Engine.LogException(e, null); }
			}
		}
	}

	internal sealed class SceneData
	{
		public int handle;
		public string name;
		public string path;
		public int buildIndex = -1;
		public bool loaded;
		public bool valid;
		public bool isPrefabHolder;
		public readonly List<GameObject> roots = new List<GameObject>();
	}

	/// <summary>The scenes' state behind SceneManager.</summary>
	internal static class SceneRegistry
	{
		internal struct BuildEntry
		{
			public string name;
			public string path;
		}

		sealed class Operation
		{
			public AsyncOperation op;
			public bool load;
			public bool sync;
			public int buildIndex;
			public BuildEntry entry;
			public LoadSceneMode mode;
			public SceneData target;
			public int steps;
		}

		static int s_NextHandle = 1;
		static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
		internal static readonly List<SceneData> s_Loaded = new List<SceneData>();
		internal static readonly List<BuildEntry> s_Build = new List<BuildEntry>();
		/// <summary>Scenes of the loaded asset bundles (paths): loadable by name or path, with build index -1.</summary>
		internal static readonly List<BuildEntry> s_BundleScenes = new List<BuildEntry>();
		static readonly List<Operation> s_Operations = new List<Operation>();
		static SceneData s_Active;
		static SceneData s_Initial;
		static bool s_HasLoaded;
		static SceneData s_DontDestroy;
		static SceneData s_PrefabHolder;

		static SceneRegistry() { Reset(); }

		internal static SceneData Get(int handle)
		{
			SceneData d;
			return s_Scenes.TryGetValue(handle, out d) ? d : null;
		}

		static SceneData NewScene(string name, string path, int buildIndex)
		{
			SceneData d = new SceneData { handle = s_NextHandle++, name = name, path = path, buildIndex = buildIndex, loaded = true, valid = true };
			s_Scenes[d.handle] = d;
			return d;
		}

		internal static SceneData ActiveSceneData { get { return s_Active; } }

		internal static SceneData DontDestroyScene { get { return s_DontDestroy; } }

		/// <summary>Holds prefabs (and clones while they are built): objects there are never active in the hierarchy.</summary>
		internal static SceneData PrefabHolder { get { return s_PrefabHolder; } }

		/// <summary>The scenes Find and FindObjectsOfType search: the loaded ones, then DontDestroyOnLoad.</summary>
		internal static IEnumerable<SceneData> SearchScenes()
		{
			foreach (SceneData d in s_Loaded.ToArray()) yield return d;
			yield return s_DontDestroy;
		}

		internal static IEnumerable<SceneData> AllScenesForReset()
		{
			List<SceneData> all = new List<SceneData>(s_Loaded);
			all.Add(s_DontDestroy);
			all.Add(s_PrefabHolder);
			return all;
		}

		internal static void MoveRootToScene(GameObject go, SceneData scene)
		{
			if (go.m_Transform.m_Parent != null || ReferenceEquals(go.m_Scene, scene)) return;
			if (go.m_Scene != null) go.m_Scene.roots.Remove(go);
			go.m_Scene = scene;
			scene.roots.Add(go);
		}

		internal static bool Matches(string name, string path, string asked)
		{
			if (asked == null) return false;
			return string.Equals(name, asked, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(path, asked, StringComparison.OrdinalIgnoreCase)
				|| (path != null && string.Equals(path, asked + ".unity", StringComparison.OrdinalIgnoreCase))
				|| (path != null && path.EndsWith("/" + asked + ".unity", StringComparison.OrdinalIgnoreCase));
		}

		internal static int BuildIndexOf(string nameOrPath)
		{
			for (int i = 0; i < s_Build.Count; i++)
				if (Matches(s_Build[i].name, s_Build[i].path, nameOrPath)) return i;
			return -1;
		}

		internal static void ReportMissing(string name)
		{
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
		}

		internal static void SetBuildScenes(string[] names)
		{
			s_Build.Clear();
			if (names != null)
			{
				foreach (string n in names)
				{
					if (string.IsNullOrEmpty(n)) throw new ArgumentException("A build scene needs a name.");
					string name = n, path = n;
					if (n.IndexOf('/') >= 0 || n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
						name = System.IO.Path.GetFileNameWithoutExtension(n);
					else
						path = "Assets/Scenes/" + n + ".unity";
					s_Build.Add(new BuildEntry { name = name, path = path });
				}
			}
			// The scene the host started in stands for the first build scene, as a player starts in it.
			if (!s_HasLoaded && s_Initial != null && s_Initial.loaded && s_Build.Count > 0)
			{
				s_Initial.name = s_Build[0].name;
				s_Initial.path = s_Build[0].path;
				s_Initial.buildIndex = 0;
			}
		}

		internal static AsyncOperation Enqueue(int buildIndex, LoadSceneMode mode, bool sync)
		{
			Operation o = new Operation { op = new AsyncOperation(), load = true, sync = sync, buildIndex = buildIndex, entry = s_Build[buildIndex], mode = mode };
			s_Operations.Add(o);
			return o.op;
		}

		/// <summary>A load by name or path: a build scene, else a scene of a loaded asset bundle; null (and an
		/// error logged) when neither has it.</summary>
		internal static AsyncOperation EnqueueNamed(string nameOrPath, LoadSceneMode mode, bool sync)
		{
			int index = BuildIndexOf(nameOrPath);
			if (index >= 0) return Enqueue(index, mode, sync);
			foreach (BuildEntry e in s_BundleScenes)
			{
				if (!Matches(e.name, e.path, nameOrPath)) continue;
				Operation o = new Operation { op = new AsyncOperation(), load = true, sync = sync, buildIndex = -1, entry = e, mode = mode };
				s_Operations.Add(o);
				return o.op;
			}
			ReportMissing(nameOrPath);
			return null;
		}

		internal static void AddBundleScene(string path)
		{
			s_BundleScenes.Add(new BuildEntry { name = System.IO.Path.GetFileNameWithoutExtension(path), path = path });
		}

		internal static void RemoveBundleScene(string path)
		{
			int i = s_BundleScenes.FindIndex(e => e.path == path);
			if (i >= 0) s_BundleScenes.RemoveAt(i);
		}

		internal static AsyncOperation EnqueueUnload(SceneData d)
		{
			foreach (Operation o in s_Operations)
				if (!o.load && ReferenceEquals(o.target, d)) return o.op;
			int stillLoaded = 0;
			foreach (SceneData s in s_Loaded)
			{
				bool leaving = false;
				foreach (Operation o in s_Operations) if (!o.load && ReferenceEquals(o.target, s)) leaving = true;
				if (!leaving) stillLoaded++;
			}
			if (stillLoaded <= 1)
			{
				Debug.LogError("Unloading the last loaded scene " + d.path + "(build index: " + d.buildIndex + "), is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
				return null;
			}
			Operation op = new Operation { op = new AsyncOperation(), load = false, target = d };
			s_Operations.Add(op);
			return op.op;
		}

		/// <summary>Called at the start of each frame: synchronous loads complete, the first pending asynchronous operation moves on.</summary>
		internal static void ProcessOperations()
		{
			foreach (Operation o in s_Operations.ToArray())
			{
				if (!o.sync) continue;
				s_Operations.Remove(o);
				CompleteLoad(o);
			}
			if (s_Operations.Count == 0) return;
			Operation head = s_Operations[0];
			if (head.steps < 2)
			{
				head.steps++;
				head.op.m_Progress = head.steps == 1 ? 0.45f : 0.9f;
			}
			if (head.steps >= 2 && (!head.load || head.op.allowSceneActivation))
			{
				s_Operations.Remove(head);
				if (head.load) CompleteLoad(head);
				else CompleteUnload(head);
			}
		}

		static void CompleteLoad(Operation o)
		{
			s_HasLoaded = true;
			if (o.mode == LoadSceneMode.Single)
				foreach (SceneData d in s_Loaded.ToArray())
					Unload(d);
			BuildEntry e = o.entry;
			SceneData scene = NewScene(e.name, e.path, o.buildIndex);
			s_Loaded.Add(scene);
			if (o.mode == LoadSceneMode.Single) s_Active = scene;
			SceneManager.RaiseLoaded(new Scene(scene.handle), o.mode);
			o.op.Complete();
		}

		static void CompleteUnload(Operation o)
		{
			SceneData d = o.target;
			if (d.loaded && s_Loaded.Contains(d)) Unload(d);
			o.op.Complete();
		}

		/// <summary>Destroys the scene's root objects at once and takes the scene out of the loaded ones.</summary>
		static void Unload(SceneData d)
		{
			foreach (GameObject root in d.roots.ToArray())
				Engine.DestroyNow(root);
			d.roots.Clear();
			d.loaded = false;
			d.valid = false;
			s_Loaded.Remove(d);
			if (ReferenceEquals(s_Active, d) && s_Loaded.Count > 0) s_Active = s_Loaded[0];
		}

		internal static void Reset()
		{
			s_Scenes.Clear();
			s_Loaded.Clear();
			s_Build.Clear();
			s_BundleScenes.Clear();
			s_Operations.Clear();
			s_HasLoaded = false;
			s_DontDestroy = NewScene("DontDestroyOnLoad", "", -1);
			s_PrefabHolder = NewScene("(prefabs)", "", -1);
			s_PrefabHolder.isPrefabHolder = true;
			s_PrefabHolder.valid = false;
			s_Initial = NewScene("Untitled", "", -1);
			s_Loaded.Add(s_Initial);
			s_Active = s_Initial;
		}
	}
}
