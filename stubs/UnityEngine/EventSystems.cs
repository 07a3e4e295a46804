// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public class BaseEventData
	{
	}

	/// <summary>What a pointer event carries: where the pointer is and what it drags.</summary>
	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public GameObject pointerDrag;
		/// <summary>The camera of the canvas pressed on (null for a screen-space overlay).</summary>
		public Camera pressEventCamera;
	}

	/// <summary>The scene's EventSystem: the pointer is over a GameObject when an active Graphic's
	/// rectangle (world position in pixels, sizeDelta around the pivot) holds Input.mousePosition.</summary>
	public class EventSystem : Behaviour
	{
		public static EventSystem current { get; private set; }

		void OnEnable() { current = this; }

		void OnDisable()
		{
			if (current == this)
				current = null;
		}

		public bool IsPointerOverGameObject()
		{
			Vector2 p = Input.mousePosition;
			foreach (Object o in Engine.FindObjects(typeof(UnityEngine.UI.Graphic), false))
			{
				UnityEngine.UI.Graphic g = (UnityEngine.UI.Graphic)o;
				RectTransform rt = g.transform as RectTransform;
				if (!g.isActiveAndEnabled || rt == null) continue;
				Vector2 min = (Vector2)rt.position - (Vector2)Vector3.Scale(rt.sizeDelta, rt.pivot);
				if (p.x >= min.x && p.y >= min.y && p.x <= min.x + rt.sizeDelta.x && p.y <= min.y + rt.sizeDelta.y) return true;
			}
			return false;
		}
	}
}
