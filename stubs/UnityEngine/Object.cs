// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything the engine knows. A destroyed object compares equal to null (== and the
	/// implicit bool), as in Unity; the C# reference itself stays valid.
	/// </summary>
	public class Object
	{
		static int s_NextInstanceID = 1;

		internal int m_InstanceID;
		internal bool m_Destroyed;
		string m_Name;

		public Object()
		{
			m_InstanceID = s_NextInstanceID++;
		}

		public string name
		{
			get { return NameOf(); }
			set { SetName(value); }
		}

		internal virtual string NameOf() { return m_Name ?? ""; }
		internal virtual void SetName(string value) { m_Name = value; }

		internal void RenewInstanceID() { m_InstanceID = s_NextInstanceID++; }

		/// <summary>A member-wise copy with its own identity (for Instantiate of plain assets).</summary>
		internal Object ShallowClone()
		{
			Object c = (Object)MemberwiseClone();
			c.RenewInstanceID();
			c.m_Destroyed = false;
			return c;
		}

		/// <summary>True when the object is destroyed (or a null reference).</summary>
		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (ReferenceEquals(other, null)) return IsNull(this);
			Object o = other as Object;
			if (ReferenceEquals(o, null)) return false;
			return this == o;
		}

		public override int GetHashCode() { return m_InstanceID; }

		public override string ToString()
		{
			if (m_Destroyed) return "null";
			return NameOf() + " (" + GetType().FullName + ")";
		}

		// ---------------------------------------------------------------- Instantiate

		public static Object Instantiate(Object original)
		{
			return Cloning.Clone(original, null, false, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloning.Clone(original, parent, false, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloning.Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloning.Clone(original, null, true, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloning.Clone(original, parent, true, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloning.Clone(original, null, false, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloning.Clone(original, parent, false, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloning.Clone(original, parent, worldPositionStays, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloning.Clone(original, null, true, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloning.Clone(original, parent, true, true, position, rotation);
		}

		// ---------------------------------------------------------------- Destroy

		/// <summary>Destroys the object at the end of the current frame (or after t seconds of scaled time).</summary>
		public static void Destroy(Object obj, float t)
		{
			Engine.QueueDestroy(obj, t);
		}

		public static void Destroy(Object obj)
		{
			Engine.QueueDestroy(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		/// <summary>Moves a root GameObject (or the root object of a component's GameObject) into the scene
		/// that survives single scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null) go = c.m_GameObject;
			if (go == null) return; // assets: nothing to keep
			if (go.m_Transform.m_Parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			SceneRegistry.MoveRootToScene(go, SceneRegistry.DontDestroyScene);
		}

		// ---------------------------------------------------------------- Find

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.FindObjects(typeof(T), false)) list.Add((T)o);
			return list.ToArray();
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	/// <summary>Thrown when an engine member of a destroyed object is used.</summary>
	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}
}
