using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// A pool of inactive copies of a prefab, kept as children of this object. The pool is known to
	/// the ObjectPoolService by the name of its GameObject.
	/// </summary>
	public class ObjectPool : MonoBehaviour
	{
		/// <summary>
		/// The prefab that the pool makes copies of.
		/// </summary>
		[Tooltip("The prefab that the pool makes copies of.")]
		public GameObject prefab;

		/// <summary>
		/// The number of objects spawned when the pool starts.
		/// </summary>
		[Tooltip("The number of objects spawned when the pool starts.")]
		public int minimumPoolSize;

		/// <summary>
		/// The maximum number of idle objects kept in the pool. Objects returned to a full pool are
		/// destroyed.
		/// </summary>
		[Tooltip("The maximum number of idle objects kept in the pool.")]
		public int maximumPoolSize;

		/// <summary>
		/// The idle objects, ready to be acquired.
		/// </summary>
		public List<GameObject> pool = new List<GameObject>();

		// The fields are set after the component is added (see ObjectPoolService.CreatePool), so
		// the minimum is spawned here rather than in Awake.
		void Start()
		{
			Spawn(minimumPoolSize - pool.Count);
		}

		/// <summary>
		/// Adds count new idle objects, without going beyond maximumPoolSize.
		/// </summary>
		/// <param name="count">The number of objects to add.</param>
		public void Spawn(int count)
		{
			for (int i = 0; i < count && pool.Count < maximumPoolSize; i++)
			{
				pool.Add(Create());
			}
		}

		/// <summary>
		/// Takes an idle object, or makes a new one when none is idle, and activates it under a
		/// new parent.
		/// </summary>
		/// <param name="newTransformParent">The new parent; null puts the object at the root.</param>
		/// <param name="binding">If set, the DataBindBase on the object and on its direct children get this context.</param>
		/// <returns>The object.</returns>
		public GameObject Acquire(Transform newTransformParent, CATContext binding)
		{
			GameObject item;
			if (pool.Count > 0)
			{
				item = pool[pool.Count - 1];
				pool.RemoveAt(pool.Count - 1);
			}
			else
			{
				item = Create();
			}
			item.transform.SetParent(newTransformParent, false);
			if (binding != null)
			{
				// Set while the object is still inactive, so the data binds take the context
				// when they are enabled below.
				DataBindBase databind = item.GetComponent<DataBindBase>();
				if (databind != null)
				{
					databind.SetContext(binding);
				}
				for (int c = 0; c < item.transform.childCount; c++)
				{
					databind = item.transform.GetChild(c).GetComponent<DataBindBase>();
					if (databind != null)
					{
						databind.SetContext(binding);
					}
				}
			}
			item.SetActive(true);
			return item;
		}

		/// <summary>
		/// Acquires several objects.
		/// </summary>
		/// <param name="count">The number of objects to acquire.</param>
		/// <param name="newTransformParent">The new parent; null puts the objects at the root.</param>
		/// <param name="binding">The context to give the objects' data binds.</param>
		/// <returns>The objects.</returns>
		public List<GameObject> Acquire(int count, Transform newTransformParent, CATContext binding)
		{
			List<GameObject> items = new List<GameObject>();
			for (int i = 0; i < count; i++)
			{
				items.Add(Acquire(newTransformParent, binding));
			}
			return items;
		}

		/// <summary>
		/// Deactivates an object and keeps it in the pool, or destroys it when the pool is full.
		/// </summary>
		/// <param name="item">The object to return.</param>
		public void Return(GameObject item)
		{
			// A destroyed object or one already idle here is not kept twice.
			if (item == null || pool.Contains(item))
			{
				return;
			}
			if (pool.Count >= maximumPoolSize)
			{
				Destroy(item);
				return;
			}
			item.SetActive(false);
			item.transform.SetParent(transform, false);
			pool.Add(item);
		}

		/// <summary>
		/// Returns several objects.
		/// </summary>
		/// <param name="items">The objects to return.</param>
		public void Return(List<GameObject> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				Return(items[i]);
			}
		}

		/// <summary>
		/// Destroys the idle objects and empties the pool.
		/// </summary>
		public void Stop()
		{
			for (int i = 0; i < pool.Count; i++)
			{
				Destroy(pool[i]);
			}
			pool.Clear();
		}

		/// <summary>
		/// Destroys the pool's GameObject, with the objects under it, after a delay.
		/// </summary>
		/// <param name="delay">Seconds to wait.</param>
		public void Destroy(float delay)
		{
			Destroy(gameObject, delay);
		}

		// Makes an inactive copy of the prefab under this object.
		private GameObject Create()
		{
			GameObject item = Instantiate(prefab, transform, false);
			item.SetActive(false);
			return item;
		}
	}
}
