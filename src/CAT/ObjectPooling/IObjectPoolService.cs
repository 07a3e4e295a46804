/*
 * Service contract for named GameObject pools: create one from a prefab with minimum and maximum
 * sizes, check for it, look it up or destroy it, and acquire or return one or many objects under a
 * given parent, optionally with a CATContext.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT.ObjectPooling {
	internal interface IObjectPoolService : IService {
		ObjectPool GetPool(string name);
		bool HasPool(string name);
		ObjectPool CreatePool(string name, GameObject prefab, int minPoolSize, int maxPoolSize);
		void DestroyPool(string name);
		
		GameObject Acquire(string name, Transform newTransformParent, CATContext binding = null);
		List<GameObject> Acquire(string name, int count, Transform newTransformParent, CATContext binding = null);
		void Return(string name, GameObject item);
		void Return(string name, List<GameObject> items);
	}
}
