// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Preferences kept in memory and in the file PlayerPrefs.json of StandIn.DataPath. The file is read
	/// on first use, written by Save (and by Application.Quit and StandIn.Reset(keepData: true)).
	/// A value read as another type than it was stored gives the default, as in Unity.
	/// </summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.json";
		static Dictionary<string, object> s_Values;
		static bool s_Dirty;

		static string FilePath { get { return Path.Combine(StandIn.DataPath, FileName); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values == null) Load();
				return s_Values;
			}
		}

		static void Load()
		{
			s_Values = new Dictionary<string, object>();
			s_Dirty = false;
			string path = FilePath;
			if (!File.Exists(path)) return;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
				{
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						string type = p.Value.GetProperty("type").GetString();
						JsonElement v = p.Value.GetProperty("value");
						if (type == "int") s_Values[p.Name] = v.GetInt32();
						else if (type == "float") s_Values[p.Name] = float.Parse(v.GetString(), CultureInfo.InvariantCulture);
						else s_Values[p.Name] = v.GetString();
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
			}
		}

		static void Set(string key, object value)
		{
			if (key == null) throw new ArgumentNullException("key");
			Values[key] = value;
			s_Dirty = true;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return key != null && Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return key != null && Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return key != null && Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static bool HasKey(string key) { return key != null && Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (key != null && Values.Remove(key)) s_Dirty = true;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			s_Dirty = true;
		}

		/// <summary>Writes the preferences to the file.</summary>
		public static void Save()
		{
			Dictionary<string, object> values = Values;
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> kv in values)
					{
						w.WriteStartObject(kv.Key);
						if (kv.Value is int) { w.WriteString("type", "int"); w.WriteNumber("value", (int)kv.Value); }
						else if (kv.Value is float) { w.WriteString("type", "float"); w.WriteString("value", ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)); }
						else { w.WriteString("type", "string"); w.WriteString("value", (string)kv.Value); }
						w.WriteEndObject();
					}
					w.WriteEndObject();
				}
				File.WriteAllBytes(FilePath, ms.ToArray());
			}
			s_Dirty = false;
		}

		/// <summary>Saves pending changes (as Unity does when the player quits).</summary>
		internal static void Flush()
		{
			if (s_Values != null && s_Dirty) Save();
		}

		/// <summary>Drops the values in memory; the next use reads the file again.</summary>
		internal static void Forget()
		{
			s_Values = null;
			s_Dirty = false;
		}
	}
}
