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

	public class BaseEventData
	{
	}

	/// <summary>What a pointer event carries: where the pointer is and what it drags.</summary>
	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public GameObject pointerDrag;
	}
}
