// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.

namespace UnityEngine
{
	/// <summary>
	/// Draws nothing; holds its materials and sorting order. Reading material gives the renderer its
	/// own copy of the shared material the first time (as Unity does), so changes to it stay on this renderer.
	/// isVisible tells whether it would be seen: enabled, on an active object, its position in view of an
	/// enabled camera.
	/// </summary>
	public class Renderer : Component
	{
		Material m_Material;
		bool m_Owned;
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get; set; }

		public bool isVisible
		{
			get
			{
				if (m_Destroyed || !m_Enabled || !m_GameObject.activeInHierarchy) return false;
				foreach (Object o in Engine.FindObjects(typeof(Camera), false))
				{
					Camera c = (Camera)o;
					if (c.isActiveAndEnabled && c.Sees(m_GameObject.m_Transform.position)) return true;
				}
				return false;
			}
		}

		public Material sharedMaterial
		{
			get { return m_Material; }
			set { m_Material = value; m_Owned = false; }
		}

		public Material material
		{
			get
			{
				if (m_Material != null && !m_Owned)
				{
					m_Material = new Material(m_Material);
					m_Owned = true;
				}
				return m_Material;
			}
			set { m_Material = value; m_Owned = true; }
		}
	}

	/// <summary>A renderer of a sprite, tinted by its colour.</summary>
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}

namespace UnityEngine.Rendering
{
	/// <summary>Sorts the renderers under it together, by its own sorting order.</summary>
	public class SortingGroup : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}
