using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.Name
{
	/// <summary>
	/// Keeps the registered GameObjects by their name and by their tag, in the order they came.
	/// </summary>
	[CATegory("Services")]
	public class NameService : ServiceBehaviour, INameService
	{
		Dictionary<string, List<GameObject>> byName = new Dictionary<string, List<GameObject>>();
		Dictionary<string, List<GameObject>> byTag = new Dictionary<string, List<GameObject>>();

		public void Initialize(Conductor conductor)
		{
		}

		public Deferred Stop()
		{
			byName.Clear();
			byTag.Clear();
			return Deferred.Succeed(true);
		}

		public void Register(GameObject obj)
		{
			Add(byName, obj.name, obj);
			Add(byTag, obj.tag, obj);
		}

		public void Remove(GameObject obj)
		{
			RemoveFrom(byName, obj);
			RemoveFrom(byTag, obj);
		}

		public List<GameObject> GetByName(string name)
		{
			return Get(byName, name);
		}

		public List<GameObject> GetByTag(string tag)
		{
			return Get(byTag, tag);
		}

		public GameObject FirstByName(string name)
		{
			List<GameObject> found = Get(byName, name);
			return found != null ? found[0] : null;
		}

		public GameObject FirstByTag(string tag)
		{
			List<GameObject> found = Get(byTag, tag);
			return found != null ? found[0] : null;
		}

		static void Add(Dictionary<string, List<GameObject>> index, string key, GameObject obj)
		{
			List<GameObject> list;
			if (!index.TryGetValue(key, out list))
				index[key] = list = new List<GameObject>();
			if (!list.Contains(obj))
				list.Add(obj);
		}

		static void RemoveFrom(Dictionary<string, List<GameObject>> index, GameObject obj)
		{
			foreach (List<GameObject> list in index.Values)
				list.RemoveAll(o => ReferenceEquals(o, obj));
		}

		/// <summary>
		/// A copy, without the objects destroyed since they were registered; null when none is
		/// left, so that CATarget goes on to search the scene.
		/// </summary>
		static List<GameObject> Get(Dictionary<string, List<GameObject>> index, string key)
		{
			List<GameObject> list;
			if (key == null || !index.TryGetValue(key, out list))
				return null;
			List<GameObject> found = list.FindAll(o => o != null);
			return found.Count > 0 ? found : null;
		}
	}
}
