// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
namespace UnityEngine
{
	/// <summary>What would draw an object. Nothing is drawn; isVisible tells whether it would be seen:
	/// enabled, on an active object, its position in view of an enabled camera.</summary>
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;

		public bool isVisible
		{
			get
			{
				if (m_Destroyed || !enabled || !m_GameObject.activeInHierarchy) return false;
				foreach (Object o in Engine.FindObjects(typeof(Camera), false))
				{
					Camera c = (Camera)o;
					if (c.isActiveAndEnabled && c.Sees(m_GameObject.m_Transform.position)) return true;
				}
				return false;
			}
		}
	}
}
