// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>An object of a scene: active flag, tag, layer, its components (the Transform first) and its place in the hierarchy.</summary>
	public sealed class GameObject : Object
	{
		internal Transform m_Transform;
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_Destroying;
		internal string m_Tag = "Untagged";
		internal int m_Layer;
		/// <summary>The scene of a root object (children use their root's).</summary>
		internal SceneData m_Scene;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			Init(name, typeof(Transform), SceneRegistry.ActiveSceneData);
		}

		public GameObject(string name, params Type[] components)
		{
			bool rect = false;
			if (components != null)
				foreach (Type t in components) if (t == typeof(RectTransform)) rect = true;
			Init(name, rect ? typeof(RectTransform) : typeof(Transform), SceneRegistry.ActiveSceneData);
			if (components != null)
				foreach (Type t in components)
					if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		/// <summary>A GameObject made directly in a given scene (clones are staged in the prefab holder).</summary>
		internal GameObject(string name, Type transformType, SceneData scene)
		{
			Init(name, transformType, scene);
		}

		void Init(string name, Type transformType, SceneData scene)
		{
			this.name = name;
			m_Scene = scene;
			m_Transform = (Transform)Engine.CreateComponentRaw(this, transformType);
			m_Transform.m_Awoken = true;
			m_Transform.m_Started = true;
			scene.roots.Add(this);
		}

		void CheckAlive()
		{
			if (m_Destroyed)
				throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
		}

		public Transform transform
		{
			get { CheckAlive(); return m_Transform; }
		}

		public GameObject gameObject { get { return this; } }

		// ------------------------------------------------------------------ active, tag, layer, scene

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				// A destroyed object reads as inactive here, and activeSelf, tag and layer still
				// return their last values. In Unity, reading any of these on a destroyed
				// GameObject throws a MissingReferenceException.
				if (m_Destroyed) return false;
				GameObject g = this;
				while (true)
				{
					if (!g.m_ActiveSelf) return false;
					Transform p = g.m_Transform.m_Parent;
					if (p == null) break;
					g = p.m_GameObject;
				}
				return g.m_Scene != null && !g.m_Scene.isPrefabHolder;
			}
		}

		public void SetActive(bool value)
		{
			CheckAlive();
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			Engine.ApplyActivation(this, was);
		}

		public string tag
		{
			get { return m_Tag; }
			// Any non-null string is accepted as a tag here. Unity throws a UnityException when
			// the tag is not defined in the project's tag list.
			set
			{
				if (value == null) throw new UnityException("Tag cannot be null.");
				m_Tag = value;
			}
		}

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public int layer
		{
			get { return m_Layer; }
			// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for any
			// other value.
			set { m_Layer = value; }
		}

		public Scene scene
		{
			get
			{
				SceneData s = RootSceneData();
				return s == null || s.isPrefabHolder ? default(Scene) : new Scene(s.handle);
			}
		}

		internal GameObject Root()
		{
			Transform t = m_Transform;
			while (t.m_Parent != null) t = t.m_Parent;
			return t.m_GameObject;
		}

		internal SceneData RootSceneData() { return Root().m_Scene; }

		// ------------------------------------------------------------------ components

		public T AddComponent<T>() where T : Component
		{
			return (T)Engine.AddComponent(this, typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		internal Component FirstComponent(Type type)
		{
			// As Unity's GetComponent: only a Component or an interface can be asked for.
			if (!typeof(Component).IsAssignableFrom(type) && !type.IsInterface)
				throw new ArgumentException("GetComponent requires that the requested component '" + type.Name + "' derives from Component or is an interface.");
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			CheckAlive();
			Component c = FirstComponent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponent(Type type)
		{
			CheckAlive();
			return FirstComponent(type);
		}

		public T[] GetComponents<T>()
		{
			CheckAlive();
			List<T> list = new List<T>();
			CollectOwn(typeof(T), list);
			return list.ToArray();
		}

		void CollectOwn<T>(Type type, List<T> into)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			CheckAlive();
			return FindInChildren(this, type, includeInactive, true);
		}

		// The object the call is made on is always searched, whatever includeInactive says.
		static Component FindInChildren(GameObject go, Type type, bool includeInactive, bool self = false)
		{
			if (self || includeInactive || go.activeInHierarchy)
			{
				Component c = go.FirstComponent(type);
				if (c != null) return c;
			}
			foreach (Transform child in go.m_Transform.m_Children)
			{
				Component c = FindInChildren(child.m_GameObject, type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			CheckAlive();
			List<T> list = new List<T>();
			CollectInChildren(this, typeof(T), includeInactive, list, true);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, Type type, bool includeInactive, List<T> into, bool self = false)
		{
			if (self || includeInactive || go.activeInHierarchy)
				go.CollectOwn(type, into);
			foreach (Transform child in go.m_Transform.m_Children)
				CollectInChildren(child.m_GameObject, type, includeInactive, into);
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

		public T GetComponentInParent<T>(bool includeInactive)
		{
			Component c = GetComponentInParent(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			CheckAlive();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				GameObject g = t.m_GameObject;
				if (!includeInactive && !g.activeInHierarchy) continue;
				Component c = g.FirstComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			CheckAlive();
			List<T> list = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				GameObject g = t.m_GameObject;
				if (!includeInactive && !g.activeInHierarchy) continue;
				g.CollectOwn(typeof(T), list);
			}
			return list.ToArray();
		}

		// ------------------------------------------------------------------ finding

		/// <summary>The first active GameObject with that name; a name with '/' is a path (leading '/': from a root).</summary>
		public static GameObject Find(string name)
		{
			if (name == null) throw new ArgumentNullException("name");
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject g in Engine.AllGameObjects(false))
					if (g.name == name) return g;
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject g in Engine.AllGameObjects(false))
			{
				if (g.name != parts[parts.Length - 1]) continue;
				// Walk the path up from the candidate.
				Transform t = g.m_Transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0; i--)
				{
					t = t.m_Parent;
					if (t == null || t.m_GameObject.name != parts[i]) { ok = false; break; }
				}
				if (ok && fromRoot && t.m_Parent != null) ok = false;
				if (ok) return g;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			// A tag that was never defined gives null here, and FindGameObjectsWithTag gives an
			// empty array. Unity throws a UnityException in both cases.
			if (tag == null) throw new UnityException("Tag cannot be null.");
			foreach (GameObject g in Engine.AllGameObjects(false))
				if (g.m_Tag == tag) return g;
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			if (tag == null) throw new UnityException("Tag cannot be null.");
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in Engine.AllGameObjects(false))
				if (g.m_Tag == tag) list.Add(g);
			return list.ToArray();
		}
	}
}
