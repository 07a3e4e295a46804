using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// A service which handles object pools.
	/// </summary>
	[CATegory("Services")]
	public class ObjectPoolService : ServiceBehaviour, IObjectPoolService
	{
		/// <summary>
		/// All of the pools in this service.
		/// </summary>
		public Dictionary<string, ObjectPool> pools;

		/// <summary>
		/// Rebuilds the name-to-pool map from the ObjectPool components on direct children only;
		/// grandchildren are not found.
		/// </summary>
		public void Initialize(Conductor conductor)
		{
			pools = new Dictionary<string, ObjectPool>();

			for (int i = 0; i < transform.childCount; i++)
			{
				ObjectPool pool = transform.GetChild(i).GetComponent<ObjectPool>();
				if (pool != null)
				{
					// Pools are keyed by GameObject name. If two children share a name, the later
					// child replaces the earlier one.
					pools[pool.name] = pool;					
				}
			}
		}

		/// <summary>
		/// Stops every pool but returns null rather than a Deferred.
		/// </summary>
		public Deferred Stop()
		{
			foreach (var kvp in pools)
				kvp.Value.Stop();
			return null;
		}

		/// <summary>
		/// Retrieves an object pool.
		/// </summary>
		/// <param name="name">The name of the pool.</param>
		/// <returns>The pool.</returns>
		public ObjectPool GetPool(string name)
		{
			// Indexing throws KeyNotFoundException for an unknown name. Call HasPool first to test
			// safely.
			return pools[name];
		}

		/// <summary>
		/// True if a pool exists with the given name.
		/// </summary>
		/// <param name="name">The name of the pool to check the existence of.</param>
		/// <returns>If the pool exists.</returns>
		public bool HasPool(string name)
		{
			return pools.ContainsKey(name);
		}

		/// <summary>
		/// Creates a new object pool.
		/// </summary>
		/// <param name="name">The name of the pool.</param>
		/// <param name="prefab">The prefab to use for the pool.</param>
		/// <param name="minPoolSize">The minimum number of items to create by default.</param>
		/// <param name="maxPoolSize">The maximum number of items to allow in the pool.</param>
		/// <returns>The pool.</returns>
		public ObjectPool CreatePool(string name, GameObject prefab, int minPoolSize, int maxPoolSize)
		{
			// Adding the component in the constructor makes GetComponent below always find it.
			GameObject gob = new GameObject(name, new System.Type[] { typeof(ObjectPool) });
			ObjectPool pool = gob.GetComponent<ObjectPool>();
			// Parenting under the service lets Initialize find this pool again by scanning
			// children.
			gob.transform.parent = transform;
			pool.prefab = prefab;
			pool.minimumPoolSize = minPoolSize;
			pool.maximumPoolSize = maxPoolSize;
			// An existing name is overwritten in the map; the old pool's GameObject stays alive
			// but is no longer registered.
			pools[name] = pool;
			return pool;
		}

		/// <summary>
		/// Destroys a pool.
		/// </summary>
		/// <param name="name">The name of the pool to destroy</param>
		public void DestroyPool(string name)
		{
			// Stop runs before Destroy and before removal from the map. An unknown name throws at
			// the first lookup.
			pools[name].Stop();
			pools[name].Destroy(1);
			pools.Remove(name);
		}

		/// <summary>
		/// Acquires an object from the pool.
		/// </summary>
		/// <param name="name">The name of the pool.</param>
		/// <param name="newTransformParent">If specified, this will be the new parent of the Transform. Otherwise, the root transform will be the parent.</param>
		/// <param name="binding">If specified, components on the new object will have its CAT contexts set to the binding.</param>
		/// <returns>The object.</returns>
		public GameObject Acquire(string name, Transform newTransformParent, CATContext binding = null)
		{
			return pools[name].Acquire(newTransformParent, binding);
		}

		/// <summary>
		/// Acquires many objects from the pool.
		/// </summary>
		/// <param name="name">The pool to acquire the objects from.</param>
		/// <param name="count">The number of objects to acquire.</param>
		/// <param name="newTransformParent">Either the new tranform parent or the root transform.</param>
		/// <param name="binding">The context binding to apply to new objects.</param>
		/// <returns>A list of objects that were acquired.</returns>
		public List<GameObject> Acquire(string name, int count, Transform newTransformParent, CATContext binding = null)
		{
			return pools[name].Acquire(count, newTransformParent, binding);
		}

		/// <summary>
		/// Places an item back in the pool.
		/// </summary>
		/// <param name="name">The pool to place the item back in</param>
		/// <param name="item">The item to place back in the pool</param>
		public void Return(string name, GameObject item)
		{
			pools[name].Return(item);
		}

		/// <summary>
		/// Places an item back in the pool.
		/// </summary>
		/// <param name="name">The pool to place the items back in</param>
		/// <param name="items">The items to place back in the pool</param>
		public void Return(string name, List<GameObject> items)
		{
			pools[name].Return(items);
		}
	}
}
