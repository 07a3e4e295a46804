// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
//
// The stand-in's asset bundle file: UTF-8 text, one entry a line (blank lines and lines starting with
// '#' are skipped; fields are split by spaces, the last field is the rest of the line):
//
//   UnityStandInAssetBundle 1
//   name <bundle name>                    optional; default: the file's name, or the last part of the URL
//   asset <TypeName> <asset name>         the asset name may hold spaces, e.g. "Assets/Prefabs/Iron Sword.prefab"
//   scene <scene path>                    e.g. "Assets/Scenes/Dungeon.unity"
//
// TypeName is a type's full name ("UnityEngine.GameObject", "EldeVia.RPG.Inventory.InventoryItem"), or
// its short name when only one loaded type has it. A GameObject or Component type is a prefab (the
// Component type is added to its root); a ScriptableObject type is made with CreateInstance; any other
// Object type with its parameterless constructor. StandIn.WriteAssetBundle writes such a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// A loaded asset bundle. LoadAsset makes the named asset the first time it is asked for (the same
	/// object after that), when the bundle lists that name with a type that the asked type accepts; null
	/// otherwise. A name matches case-insensitively, as listed or as the file name (without extension) of a
	/// listed path; the asset is named so too. While the bundle is loaded its scenes can be loaded by
	/// SceneManager by name or path. Two bundles of the same name cannot be loaded at once.
	/// </summary>
	public class AssetBundle : Object
	{
		internal const string Header = "UnityStandInAssetBundle 1";

		sealed class Entry
		{
			public string name;
			public string typeName;
			public Object loaded;
		}

		readonly List<Entry> m_Assets = new List<Entry>();
		readonly List<string> m_Scenes = new List<string>();

		static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		static AssetBundle()
		{
			StandIn.Resetting += () =>
			{
				foreach (AssetBundle b in s_Loaded) b.m_Destroyed = true;
				s_Loaded.Clear();
			};
		}

		AssetBundle() { }

		// ------------------------------------------------------------------ loading the bundle

		/// <summary>The bundle in that file; null (an error logged) when the file is missing, is not a
		/// bundle, or a bundle of the same name is loaded.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (path == null) throw new ArgumentNullException("path");
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			byte[] data;
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				Debug.LogError("Unable to open archive file: " + path + " (" + e.Message + ")");
				return null;
			}
			string error;
			AssetBundle b = Load(data, Path.GetFileName(path), out error);
			if (b == null) Debug.LogError(error);
			return b;
		}

		/// <summary>Reads a bundle from a file's bytes and loads it; null and the reason when it cannot.</summary>
		internal static AssetBundle Load(byte[] data, string defaultName, out string error)
		{
			AssetBundle b = Parse(data, defaultName);
			if (b == null)
			{
				error = "Failed to read data for the AssetBundle '" + defaultName + "'.";
				return null;
			}
			foreach (AssetBundle other in s_Loaded)
			{
				if (string.Equals(other.name, b.name, StringComparison.OrdinalIgnoreCase))
				{
					error = "The AssetBundle '" + b.name + "' can't be loaded because another AssetBundle with the same files is already loaded.";
					return null;
				}
			}
			s_Loaded.Add(b);
			foreach (string scene in b.m_Scenes) SceneRegistry.AddBundleScene(scene);
			error = null;
			return b;
		}

		static AssetBundle Parse(byte[] data, string defaultName)
		{
			if (data == null) return null;
			string text;
			try
			{
				text = new UTF8Encoding(false, true).GetString(data);
			}
			catch (DecoderFallbackException)
			{
				return null;
			}
			if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			if (lines.Length == 0 || lines[0].Trim() != Header) return null;
			AssetBundle b = new AssetBundle();
			b.name = defaultName ?? "";
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				string rest;
				string key = Cut(line, out rest);
				if (key == "name" && rest.Length > 0)
					b.name = rest;
				else if (key == "scene" && rest.Length > 0)
					b.m_Scenes.Add(rest);
				else if (key == "asset")
				{
					string assetName;
					string typeName = Cut(rest, out assetName);
					if (typeName.Length == 0 || assetName.Length == 0) return null;
					b.m_Assets.Add(new Entry { name = assetName, typeName = typeName });
				}
				else return null;
			}
			return b;
		}

		/// <summary>The first space-separated field; the rest of the line (trimmed) goes to rest.</summary>
		static string Cut(string line, out string rest)
		{
			int sp = line.IndexOf(' ');
			if (sp < 0) { rest = ""; return line; }
			rest = line.Substring(sp + 1).Trim();
			return line.Substring(0, sp);
		}

		/// <summary>The text of a bundle file (see the top of AssetBundle.cs).</summary>
		internal static string Write(string bundleName, IEnumerable<KeyValuePair<string, Type>> assets, IEnumerable<string> scenes)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(Header).Append('\n');
			if (!string.IsNullOrEmpty(bundleName)) sb.Append("name ").Append(OneLine(bundleName)).Append('\n');
			if (assets != null)
			{
				foreach (KeyValuePair<string, Type> a in assets)
				{
					if (string.IsNullOrEmpty(a.Key)) throw new ArgumentException("An asset needs a name.");
					if (a.Value == null || !typeof(Object).IsAssignableFrom(a.Value)) throw new ArgumentException("The asset '" + a.Key + "' needs a type derived from UnityEngine.Object.");
					string typeName = a.Value.FullName;
					if (typeName == null || typeName.IndexOf(' ') >= 0) throw new ArgumentException("The type of the asset '" + a.Key + "' cannot be written by name.");
					sb.Append("asset ").Append(typeName).Append(' ').Append(OneLine(a.Key)).Append('\n');
				}
			}
			if (scenes != null)
			{
				foreach (string s in scenes)
				{
					if (string.IsNullOrEmpty(s)) throw new ArgumentException("A scene needs a path.");
					sb.Append("scene ").Append(OneLine(s)).Append('\n');
				}
			}
			return sb.ToString();
		}

		static string OneLine(string s)
		{
			string t = s.Trim();
			if (t.Length == 0 || t.IndexOf('\n') >= 0 || t.IndexOf('\r') >= 0) throw new ArgumentException("'" + s + "' cannot be written on one line.");
			return t;
		}

		// ------------------------------------------------------------------ what it holds

		public string[] GetAllScenePaths() { return m_Scenes.ToArray(); }

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			if (name == null) throw new ArgumentNullException("name", "The input asset name cannot be null.");
			if (type == null) throw new ArgumentNullException("type", "The input type cannot be null.");
			if (m_Destroyed)
			{
				Debug.LogError("The AssetBundle has been unloaded; '" + name + "' cannot be loaded from it.");
				return null;
			}
			foreach (Entry e in m_Assets)
			{
				if (!NameMatches(e.name, name)) continue;
				Type listed = ResolveType(e.typeName);
				if (listed == null || !Accepts(listed, type)) continue;
				if (Object.IsNull(e.loaded))
				{
					e.loaded = Create(listed, AssetName(e.name));
					if (e.loaded == null) return null;
				}
				GameObject prefab = e.loaded as GameObject;
				if (prefab != null && !type.IsInstanceOfType(prefab))
					return prefab.GetComponent(type);
				return type.IsInstanceOfType(e.loaded) ? e.loaded : null;
			}
			return null;
		}

		/// <summary>Unloads the bundle (its scenes can no longer be loaded, it compares equal to null); with
		/// unloadAllLoadedObjects the assets loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (m_Destroyed) return;
			if (unloadAllLoadedObjects)
			{
				foreach (Entry e in m_Assets)
				{
					if (!Object.IsNull(e.loaded)) Engine.DestroyNow(e.loaded);
					e.loaded = null;
				}
			}
			foreach (string scene in m_Scenes) SceneRegistry.RemoveBundleScene(scene);
			s_Loaded.Remove(this);
			m_Destroyed = true;
		}

		// ------------------------------------------------------------------ assets

		static bool NameMatches(string listed, string asked)
		{
			if (asked == null) return false;
			return string.Equals(listed, asked, StringComparison.OrdinalIgnoreCase)
				|| (listed.IndexOf('/') >= 0 && string.Equals(Path.GetFileNameWithoutExtension(listed), asked, StringComparison.OrdinalIgnoreCase));
		}

		static string AssetName(string listed)
		{
			return listed.IndexOf('/') >= 0 ? Path.GetFileNameWithoutExtension(listed) : listed;
		}

		static bool IsPrefabType(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

		/// <summary>Whether an asset listed with that type can be given for the asked type (for a prefab: the
		/// GameObject, or a component of its root).</summary>
		static bool Accepts(Type listed, Type asked)
		{
			if (asked.IsAssignableFrom(listed)) return true;
			if (!IsPrefabType(listed)) return false;
			return asked.IsAssignableFrom(typeof(GameObject)) || asked.IsAssignableFrom(typeof(Transform));
		}

		static Object Create(Type listed, string assetName)
		{
			if (listed.IsAbstract || listed.ContainsGenericParameters)
			{
				Debug.LogError("The asset '" + assetName + "' of type " + listed.FullName + " cannot be made.");
				return null;
			}
			if (IsPrefabType(listed))
			{
				GameObject go = StandIn.NewPrefab(assetName);
				if (listed != typeof(GameObject) && listed != typeof(Transform))
					go.AddComponent(listed);
				return go;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(listed))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(listed);
				if (so != null) so.name = assetName;
				return so;
			}
			Object o;
			try
			{
				o = (Object)Activator.CreateInstance(listed, true);
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Debug.LogError("The asset '" + assetName + "' of type " + listed.FullName + " cannot be made: " + inner.Message);
				return null;
			}
			o.name = assetName;
			return o;
		}

		/// <summary>A type by full name, else by short name when only one loaded type has it; null when none.</summary>
		static Type ResolveType(string typeName)
		{
			Type found;
			if (s_Types.TryGetValue(typeName, out found) && found != null) return found;
			found = null;
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly a in assemblies)
			{
				Type t = a.GetType(typeName, false);
				if (t != null && typeof(Object).IsAssignableFrom(t)) { found = t; break; }
			}
			if (found == null)
			{
				int count = 0;
				foreach (Assembly a in assemblies)
				{
					foreach (Type t in TypesOf(a))
					{
						if (t == null || t.Name != typeName || !typeof(Object).IsAssignableFrom(t)) continue;
						found = t;
						count++;
					}
				}
				if (count > 1) found = null;
			}
			if (found == null) Debug.LogWarning("The asset type '" + typeName + "' of an AssetBundle is not known.");
			else s_Types[typeName] = found;
			return found;
		}

		static Type[] TypesOf(Assembly a)
		{
			try
			{
				return a.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types;
			}
			catch (Exception)
			{
				return Type.EmptyTypes;
			}
		}
	}
}
