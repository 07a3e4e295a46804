// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Place in the hierarchy (parent, children in order) and local/world position, rotation and scale.</summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		protected Transform() { }

		void CheckAlive()
		{
			// Only SetParent checks this in this stub, so other members such as position or
			// GetChild keep working on a destroyed Transform, whereas Unity throws
			// MissingReferenceException when any member of a destroyed Transform is used.
			if (m_Destroyed)
				throw new MissingReferenceException("The object of type 'Transform' has been destroyed but you are still trying to access it.");
		}

		// ------------------------------------------------------------------ hierarchy

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			CheckAlive();
			if (!ReferenceEquals(parent, null) && parent.m_Destroyed)
				throw new MissingReferenceException("The new parent has been destroyed.");
			if (ReferenceEquals(parent, m_Parent)) return;
			if (parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("Setting the parent of '" + name + "' to one of its own children is not allowed.");
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool wasActive = m_GameObject.activeInHierarchy;
			Hierarchy.Reparent(this, parent);
			if (worldPositionStays)
			{
				rotation = rot;
				position = pos;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.ApplyActivation(m_GameObject, wasActive);
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public int childCount { get { return m_Children.Count; } }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		/// <summary>The child of that name (inactive ones too); a path "a/b/c" goes down several levels, ".." goes up one.</summary>
		public Transform Find(string n)
		{
			if (n == null) throw new ArgumentNullException("n");
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				if (part == "..")
				{
					t = t.m_Parent;
					if (t == null) return null;
					continue;
				}
				Transform next = null;
				foreach (Transform c in t.m_Children)
					if (c.m_GameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public bool IsChildOf(Transform parent)
		{
			if (ReferenceEquals(parent, null)) return false;
			for (Transform t = this; t != null; t = t.m_Parent)
				if (ReferenceEquals(t, parent)) return true;
			return false;
		}

		public int GetSiblingIndex()
		{
			if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
			SceneData s = m_GameObject.m_Scene;
			return s == null ? 0 : Math.Max(0, s.roots.IndexOf(m_GameObject));
		}

		public void SetSiblingIndex(int index)
		{
			if (m_Parent != null)
				Move(m_Parent.m_Children, this, index);
			else if (m_GameObject.m_Scene != null)
				Move(m_GameObject.m_Scene.roots, m_GameObject, index);
		}

		static void Move<T>(List<T> list, T item, int index)
		{
			list.Remove(item);
			if (index < 0) index = 0;
			if (index > list.Count) index = list.Count;
			list.Insert(index, item);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		/// <summary>Enumerates the children by index, as Unity does (changes while enumerating shift it).</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_Children.Count; i++)
				yield return m_Children[i];
		}

		// ------------------------------------------------------------------ local values

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = Quaternion.Normalize(value); }
		}

		// ------------------------------------------------------------------ world values

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set
			{
				Quaternion v = Quaternion.Normalize(value);
				m_LocalRotation = m_Parent == null ? v : Quaternion.Normalize(Quaternion.Inverse(m_Parent.rotation) * v);
			}
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>World scale as the product of the local scales up the hierarchy (rotation ignored).</summary>
		public Vector3 lossyScale
		{
			// Unity derives lossyScale from the world rotation-and-scale matrix, so under a
			// rotated parent with unequal scale its value can differ from this plain product of
			// local scales.
			get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		// ------------------------------------------------------------------ conversions

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? local : m_Parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}

		// ------------------------------------------------------------------ moving

		/// <summary>Turns about the axis in local space.</summary>
		public void Rotate(Vector3 axis, float angle) { localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis); }
	}

	/// <summary>The Transform of a UI object: its rectangle values are plain fields (no layout is computed).</summary>
	public sealed class RectTransform : Transform
	{
		internal Vector2 m_AnchoredPosition = Vector2.zero;
		internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
		internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

		RectTransform() { }

		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }

		internal void CopyRectFrom(RectTransform o)
		{
			m_AnchoredPosition = o.m_AnchoredPosition;
			m_SizeDelta = o.m_SizeDelta;
			m_Pivot = o.m_Pivot;
			m_AnchorMin = o.m_AnchorMin;
			m_AnchorMax = o.m_AnchorMax;
		}
	}

	/// <summary>Changes to the hierarchy without messages (callers send them).</summary>
	internal static class Hierarchy
	{
		/// <summary>Moves a transform under a new parent (null: a root of the scene it was in), last among its siblings.</summary>
		internal static void Reparent(Transform t, Transform parent)
		{
			GameObject go = t.m_GameObject;
			SceneData scene = go.RootSceneData();
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			else if (go.m_Scene != null) go.m_Scene.roots.Remove(go);
			t.m_Parent = parent;
			if (parent != null)
			{
				parent.m_Children.Add(t);
				go.m_Scene = null;
			}
			else
			{
				go.m_Scene = scene;
				if (scene != null) scene.roots.Add(go);
			}
		}

		/// <summary>Takes an object out of the hierarchy (when destroyed).</summary>
		internal static void Detach(GameObject go)
		{
			Transform t = go.m_Transform;
			if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
			else if (go.m_Scene != null) go.m_Scene.roots.Remove(go);
		}

		/// <summary>Replaces a GameObject's Transform by a RectTransform in the same place.</summary>
		internal static RectTransform ReplaceWithRectTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			go.m_Components.Remove(old);
			RectTransform rt = (RectTransform)Engine.CreateComponentRaw(go, typeof(RectTransform));
			go.m_Components.Remove(rt);
			go.m_Components.Insert(0, rt);
			rt.m_Awoken = true;
			rt.m_Started = true;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if (old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			foreach (Transform c in old.m_Children)
			{
				c.m_Parent = rt;
				rt.m_Children.Add(c);
			}
			old.m_Children.Clear();
			old.m_Parent = null;
			old.m_Destroyed = true;
			go.m_Transform = rt;
			return rt;
		}
	}
}
