// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A part of a GameObject. Made by GameObject.AddComponent (its constructor already sees gameObject).</summary>
	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_EnabledNotified;
		internal bool m_DestroySent;

		public Component()
		{
			m_GameObject = Engine.s_Constructing;
		}

		internal override string NameOf() { return m_GameObject != null ? m_GameObject.name : base.NameOf(); }
		internal override void SetName(string value)
		{
			if (m_GameObject != null) m_GameObject.name = value;
			else base.SetName(value);
		}

		GameObject Owner()
		{
			if (m_Destroyed || m_GameObject == null)
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
			return m_GameObject;
		}

		public GameObject gameObject { get { return Owner(); } }

		public Transform transform { get { return Owner().m_Transform; } }

		public string tag
		{
			get { return Owner().tag; }
			set { Owner().tag = value; }
		}

		public bool CompareTag(string tag) { return Owner().CompareTag(tag); }

		public T GetComponent<T>() { return Owner().GetComponent<T>(); }
		public Component GetComponent(Type type) { return Owner().GetComponent(type); }

		public T[] GetComponents<T>() { return Owner().GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return Owner().GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return Owner().GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return Owner().GetComponentInChildren(type, includeInactive); }

		public T[] GetComponentsInChildren<T>() { return Owner().GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Owner().GetComponentsInChildren<T>(includeInactive); }

		public T GetComponentInParent<T>() { return Owner().GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { return Owner().GetComponentInParent<T>(includeInactive); }

		public T[] GetComponentsInParent<T>() { return Owner().GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return Owner().GetComponentsInParent<T>(includeInactive); }
	}

	/// <summary>A component that can be enabled and disabled; enabling sends OnEnable, disabling OnDisable.</summary>
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return;
				if (value) Engine.AwakeAndEnable(this);
				else Engine.Disable(this);
			}
		}

		/// <summary>True between OnEnable and OnDisable: enabled, on an active object.</summary>
		public bool isActiveAndEnabled
		{
			get { return m_EnabledNotified && !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}
}

namespace UnityEngine
{
	/// <summary>Fades and blocks a group of UI elements; only its values are kept.</summary>
	public class CanvasGroup : Behaviour
	{
		/// <summary>
		/// These are plain fields here, whereas Unity's CanvasGroup exposes alpha, interactable and
		/// blocksRaycasts as properties.
		/// </summary>
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
