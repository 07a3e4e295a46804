/*
 * Keeps IStorable state on the local disk: each state dictionary is written as JSON under
 * Application.persistentDataPath, with one folder per storage key value and a file named after the
 * item's type name plus ".tfs". Save, Load and Delete use one file per item. List items of a type
 * share one file in the parent folder, holding a dictionary from each item's last key value to its
 * state; UpdateListItem and DeleteListItem rewrite that file and LoadList reads it. All work runs
 * before the method returns, and exceptions are caught and returned through Deferred.Fail rather
 * than thrown.
 */
namespace EldeVia.Storage
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using JsonFx.Json;
	using EldeVia.CAT;
	using UnityEngine;

	[CATegory("Services")]
	public class LocalStorageService : ServiceBehaviour, IStorageService 
	{
		#region IService functions

		/// <summary>
		/// Initialize the specified conductor.
		/// </summary>
		/// <param name="conductor">Conductor.</param>
		public void Initialize(Conductor conductor)
		{
		}

		/// <summary>
		/// Lets a service complete after receiving Stop, this is essentially a graceful shut down. This
		/// function returns a deferred with true immediately.
		/// </summary>
		/// <returns>Completed status of the service's task.</returns>
		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}

		#endregion

		#region IStorageService functions


		public Deferred Save(IStorable item)
		{
			try
			{
				// The state is read first because the path is built from key values inside it.
				Dictionary<string, object> state = item.GetState(this);

				string path = GetPath (item, state, false);

				if(!Directory.Exists(Path.GetDirectoryName(path)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				}

				string json = JsonWriter.Serialize(state);

				// File.Create replaces any existing file, so each save overwrites the previous one
				// completely.
				using (FileStream fs = File.Create(path))
				{
					using (StreamWriter sw = new StreamWriter(fs))
					{
						sw.WriteLine(json);
					}
				}
				return Deferred.Succeed(true);
			}
			catch(Exception ex)
			{
				Debug.LogException(ex);
				return Deferred.Fail(ex);
			}
		}

		/// <summary>
		/// Fills either the given object, a clone of it made under parent when instantiate is true,
		/// or a fresh item, from the file named by the key values and the item's type name.
		/// </summary>
		public Deferred Load<T>(List<string> keys, GameObject into = null, bool instantiate = false, Transform parent = null) where T : IStorable
		{
			try
			{
				T item;
				if(into != null)
				{
					if(instantiate)
					{
						into = UnityEngine.Object.Instantiate(into, parent) as GameObject;
						if(parent != null)
						{
							into.transform.parent = parent;
						}
					}
					item = into.GetComponent<T>();
					if(item == null)
					{
						return Deferred.Fail(new ArgumentException("Can not load " + typeof(T).Name + " into " + into.name + " as it has no matching " + typeof(T).Name + " component."));
					}
				}
				else
				{
					// With no object given, a component type needs a host, so a GameObject named
					// temp is made for it; any other type needs a parameterless constructor.
					if(typeof(Component).IsAssignableFrom(typeof(T)))
					{
						GameObject temp = new GameObject("temp", typeof(T));

						item = temp.GetComponent<T>();
						if(parent != null)
						{
							temp.transform.parent = parent;
						}
					}
					else
					{
						item = (T)Activator.CreateInstance(typeof(T));
					}
				}

				// The item is created before the path because the file name comes from its type
				// name.
				string path = GetPath (keys, item.GetTypeName(this));
				if(!File.Exists(path))
				{
					// A missing file is not an error: the Deferred succeeds with null and SetState
					// is never called.
					return Deferred.Succeed(null);
				}

				string json;
				using (FileStream fs = File.OpenRead(path))
				{
					using (StreamReader sr = new StreamReader(fs))
					{
						json = sr.ReadToEnd();
					}
				}

				object itemData = JsonReader.Deserialize(json);

				item.SetState(this, itemData as Dictionary<string, object>);

				return Deferred.Succeed(item);

			} catch (Exception ex)
			{
				return Deferred.Fail(ex);
			}
		}

		public Deferred Delete(IStorable item)
		{
			try
			{
				Dictionary<string, object> state = item.GetState(this);
				string path = GetPath (item, state, false);
				if(File.Exists(path))
					File.Delete (path);
				return Deferred.Succeed(true);
			} 
			catch(Exception ex)
			{
				return Deferred.Fail(ex);
			}
		}

		/// <summary>
		/// Builds one item per entry in the type's list file, as clones of template under parent,
		/// as components found or created under parent, or as plain instances.
		/// </summary>
		public Deferred LoadList<T>(List<string> keys, GameObject template = null, Transform parent = null) where T : IStorable
		{
			try
			{
				T item;
				GameObject toDelete = null;
				// This first item only supplies the type name; a temporary host made here is
				// destroyed before returning.
				if(template != null)
				{
					item = template.GetComponent<T>();
					if(item == null)
					{
						return Deferred.Fail(new ArgumentException("Can not load " + typeof(T).Name + " into " + template.name + " as it has no matching " + typeof(T).Name + " component."));
					}
				}
				else
				{
					if(typeof(Component).IsAssignableFrom(typeof(T)))
					{
						toDelete = new GameObject("temp", typeof(T));

						item = toDelete.GetComponent<T>();
					}
					else
					{
						item = (T)Activator.CreateInstance(typeof(T));
					}
				}

				// This overload turns every key into a folder, so callers pass only the
				// parent-level values and not an item's own key.
				Dictionary<string, object>  itemDatume = LoadListData(keys, item.GetTypeName(this));

				List<T> ret = new List<T>();
				if(itemDatume == null)
				{
					if(toDelete != null)
					{
						UnityEngine.Object.Destroy (toDelete);
					}
					return Deferred.Succeed(ret);
				}

				foreach(object data in itemDatume.Values)
				{
					if(template != null)
					{
						item = (UnityEngine.Object.Instantiate(template, parent) as GameObject).GetComponent<T>();
					}
					else if(typeof(Component).IsAssignableFrom(typeof(T)))
					{
						// An existing child found by parent.Find under the entry's "name" value,
						// or else the type name, is reused; an entry named Door under a parent
						// with a Door child fills that child instead of adding one.
						string nameKey = typeof(T).Name;
						if((data as Dictionary<string, object>).ContainsKey("name"))
						{
							nameKey = (data as Dictionary<string, object>)["name"] as string;
						}
						if(parent != null && !String.IsNullOrEmpty(nameKey))
						{
							Transform existing = parent.Find(nameKey);
							GameObject g = null;
							if(existing == null)
							{
								g = new GameObject(nameKey, typeof(T));
								g.transform.parent = parent;
							}
							else
							{
								g = existing.gameObject;
							}
							item = g.GetComponent<T>();
						}
						else
						{
							GameObject g = new GameObject(nameKey, typeof(T));
							item = g.GetComponent<T>();
							if(parent != null)
							{
								g.transform.parent = parent;
							}
						}
					}
					else
					{
						item = (T)Activator.CreateInstance(typeof(T));
					}
					item.SetState(this, data as Dictionary<string,object>);
					ret.Add(item);
				}

				if(toDelete != null)
				{
					UnityEngine.Object.Destroy (toDelete);
				}

				return Deferred.Succeed(ret);
			}
			catch(Exception ex)
			{
				return Deferred.Fail(ex);
			}
		}

		/// <summary>
		/// Read-modify-write of the list file: the item's state replaces or adds the entry under
		/// its last key value. With storage keys accountID, characterID, questID and questID "q5",
		/// entry q5 in the account/character folder's file is overwritten.
		/// </summary>
		public Deferred UpdateListItem(IStorable item)
		{
			try
			{
				Dictionary<string, object> state = item.GetState(this);
				Dictionary<string, object> allStates = LoadListData (item, state);
				List<string> keys = item.GetStorageKeys(this);
				// The lookup throws if the state lacks that key and the cast fails if its value is
				// not a string; both end in the catch.
				string uid = (string)state[keys[keys.Count-1]];
				if(allStates == null)
					allStates = new Dictionary<string, object>();
				allStates[uid] = state;
				SaveListData (GetItemKeyValues(item, state, true), item.GetTypeName(this), allStates);
				return Deferred.Succeed(true);
			}
			catch(Exception ex)
			{
				Debug.LogError(ex);
				return Deferred.Fail(ex);
			}
		}

		public Deferred DeleteListItem(IStorable item)
		{
			try
			{
				Dictionary<string, object> state = item.GetState(this);
				Dictionary<string, object> allStates = LoadListData (item, state);
				List<string> keys = item.GetStorageKeys(this);
				string uid = (string)state[keys[keys.Count-1]];
				// Removing an absent entry succeeds without touching the file; otherwise the file
				// is rewritten even if the removal leaves it empty.
				if(allStates == null || !allStates.ContainsKey(uid))
				{
					return Deferred.Succeed(true);
				}
				allStates.Remove(uid);
				SaveListData (GetItemKeyValues(item, state, true), item.GetTypeName(this), allStates);
			
				return Deferred.Succeed(true);
				
			}
			catch(Exception ex)
			{
				return Deferred.Fail(ex);
			}
		}

		private Dictionary<string, object> LoadListData(List<string> keys, string typeName)
		{
			string path = GetPath (keys, typeName, false);
			if(!File.Exists(path))
			{
				return null;
			}

			string json;
			using (FileStream fs = File.OpenRead(path))
			{
				using (StreamReader sr = new StreamReader(fs))
				{
					json = sr.ReadToEnd();
				}
			}
			
			Dictionary<string, object> stateList = JsonReader.Deserialize(json) as Dictionary<string, object>;

			return stateList;
		}

		/// <summary>
		/// Resolves each storage key name to its string value in the state, in key order; the last
		/// value is the entry id the list methods use.
		/// </summary>
		private List<string> GetItemKeyValues(IStorable item, Dictionary<string, object> itemData, bool isList = false)
		{
			List<string> ret = new List<string>();
			List<string> keys = item.GetStorageKeys(this); 
			int len = keys.Count;
			for(int i = 0; i < len; i++)
			{
				ret.Add ((string)itemData[keys[i]]);
			}
			return ret;
		}

		private Dictionary<string, object> LoadListData(IStorable item, Dictionary<string, object> itemData)
		{
			// isList true drops the last key, so this reads the shared list file rather than the
			// item's own file.
			string path = GetPath (item, itemData, true);
			if(!File.Exists(path))
			{
				return null;
			}

			string json;
			using (FileStream fs = File.OpenRead(path))
			{
				using (StreamReader sr = new StreamReader(fs))
				{
					json = sr.ReadToEnd();
				}
			}
			
			Dictionary<string, object> stateList = JsonReader.Deserialize(json) as Dictionary<string, object>;

			return stateList;
		}

		private void SaveListData(List<string> keys, string typeName, Dictionary<string, object> data)
		{
			// isList drops the last value here too, so the write goes to the same file
			// LoadListData(item, state) reads.
			string path = GetPath (keys, typeName, true);
			if(!Directory.Exists(Path.GetDirectoryName(path)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			}
			
			string json = JsonWriter.Serialize(data);
			
			using (FileStream fs = File.Create(path))
			{
				using (StreamWriter sw = new StreamWriter(fs))
				{
					sw.WriteLine(json);
				}
			}
		}

		/// <summary>
		/// Joins key values as folders under persistentDataPath, leaving out the last one when
		/// isList is true. Keys ["a", "b", "c"] with type Quest give a/b/c/Quest.tfs, or
		/// a/b/Quest.tfs as a list.
		/// </summary>
		private string GetPath(List<string> keys, string typeName, bool isList = false)
		{
			string path = Application.persistentDataPath;
			int count = keys.Count;
			if(isList)
			{
				count--;
			}
			for(int i = 0; i < count; i++)
			{
				string key = keys[i];
				// An empty key before the last one throws; only the last key may be empty.
				if(i < keys.Count-1 && String.IsNullOrEmpty(key))
				{
					throw new Exception("Can't serialize " + typeName + " due to missing key " + keys[i]);
				}
				path = Path.Combine(path, key);
			}
			
			path = Path.Combine(path, typeName + ".tfs");
			return path;
		}

		/// <summary>
		/// Same layout as the overload above, but key names come from the item and their values
		/// from the state dictionary.
		/// </summary>
		private string GetPath(IStorable item, Dictionary<string, object> data, bool isList = false)
		{
			List<string> keys = item.GetStorageKeys(this);

			string path = Application.persistentDataPath;
			int len = keys.Count;
			if(isList)
			{
				len--;
			}
			for(int i = 0; i < len; i++)
			{
				string key = (string)data[keys[i]];
				if(i < keys.Count-1 && String.IsNullOrEmpty(key))
				{
					throw new Exception("Can't serialize " + item.GetType().Name + " due to missing key " + keys[i]);
				}
				path = Path.Combine(path, key);
			}
			
			path = Path.Combine(path, item.GetTypeName(this) + ".tfs");
			return path;
		}

		#endregion
	}
}
