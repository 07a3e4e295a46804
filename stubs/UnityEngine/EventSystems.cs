// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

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

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler
	{
		void OnDrop(PointerEventData eventData);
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

	/// <summary>
	/// Turns the mouse (StandIn.SetMousePosition / SetMouseButton, left button) into UI events each
	/// frame, as a scene's EventSystem with its input module does. The object under the pointer is
	/// the topmost active Graphic whose RectTransform holds the point (later in the hierarchy is on
	/// top), skipping those under a CanvasGroup that does not block raycasts. Pressing sends
	/// pointer-down; moving while pressed begins and continues a drag of the nearest drag handler;
	/// releasing sends pointer-up, then a drop on the object under the pointer and the end of the
	/// drag, or a click when it is released over what was pressed. Each event goes to the first
	/// object, from the hit upwards, that handles it.
	/// </summary>
	public class EventSystem : Behaviour
	{
		public static EventSystem current { get; private set; }

		public GameObject currentSelectedGameObject { get; private set; }

		GameObject hovered, pressed, clickTarget, dragged;
		bool dragging;
		Vector2 pressPosition, lastPosition;

		void OnEnable() { current = this; }

		void OnDisable()
		{
			if (current == this)
				current = null;
		}

		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

		void Update()
		{
			Vector2 position = Input.mousePosition;
			PointerEventData data = new PointerEventData { position = position, pointerDrag = dragging ? dragged : null };
			GameObject hit = RaycastAll(position);

			if (hit != hovered)
			{
				Execute<IPointerExitHandler>(hovered, data, h => h.OnPointerExit(data));
				hovered = hit;
				Execute<IPointerEnterHandler>(hovered, data, h => h.OnPointerEnter(data));
			}

			if (Input.GetMouseButtonDown(0))
			{
				pressPosition = lastPosition = position;
				pressed = Execute<IPointerDownHandler>(hit, data, h => h.OnPointerDown(data));
				clickTarget = Handler<IPointerClickHandler>(hit);
				dragged = Handler<IDragHandler>(hit);
				dragging = false;
				if (hit != null)
					SetSelectedGameObject(hit);
			}
			else if (Input.GetMouseButton(0) && dragged != null && position != lastPosition)
			{
				lastPosition = position;
				data.pointerDrag = dragged;
				if (!dragging)
				{
					dragging = true;
					Execute<IBeginDragHandler>(dragged, data, h => h.OnBeginDrag(data));
				}
				Execute<IDragHandler>(dragged, data, h => h.OnDrag(data));
			}

			if (Input.GetMouseButtonUp(0))
			{
				Execute<IPointerUpHandler>(pressed, data, h => h.OnPointerUp(data));
				if (dragging)
				{
					hit = RaycastAll(position);
					Execute<IDropHandler>(hit, data, h => h.OnDrop(data));
					Execute<IEndDragHandler>(dragged, data, h => h.OnEndDrag(data));
				}
				else if (clickTarget != null && clickTarget == Handler<IPointerClickHandler>(hit))
				{
					Execute<IPointerClickHandler>(clickTarget, data, h => h.OnPointerClick(data));
				}
				pressed = clickTarget = dragged = null;
				dragging = false;
			}
		}

		/// <summary>The first object from go upwards with an active component that handles T.</summary>
		static GameObject Handler<T>(GameObject go) where T : class
		{
			for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
				foreach (Component c in t.GetComponents<Component>())
					if (c is T && (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled))
						return t.gameObject;
			return null;
		}

		static GameObject Execute<T>(GameObject go, PointerEventData data, Action<T> call) where T : class
		{
			GameObject target = Handler<T>(go);
			if (target != null)
				foreach (Component c in target.GetComponents<Component>())
					if (c is T)
						call(c as T);
			return target;
		}

		/// <summary>Whether a Graphic (as events find it) is under the mouse.</summary>
		public bool IsPointerOverGameObject() { return RaycastAll(Input.mousePosition) != null; }

		static GameObject RaycastAll(Vector2 position)
		{
			GameObject top = null;
			List<int> topPath = null;
			foreach (UI.Graphic g in Object.FindObjectsOfType<UI.Graphic>())
			{
				if (!g.isActiveAndEnabled || !RectTransformUtility.RectangleContainsScreenPoint(g.transform as RectTransform, position) || !BlocksRaycasts(g.transform))
					continue;
				List<int> path = HierarchyPath(g.transform);
				if (topPath == null || Compare(path, topPath) > 0)
				{
					top = g.gameObject;
					topPath = path;
				}
			}
			return top;
		}

		static bool BlocksRaycasts(Transform t)
		{
			for (; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && !group.blocksRaycasts)
					return false;
			}
			return true;
		}

		static List<int> HierarchyPath(Transform t)
		{
			List<int> path = new List<int>();
			for (; t != null; t = t.parent)
				path.Insert(0, t.GetSiblingIndex());
			return path;
		}

		static int Compare(List<int> a, List<int> b)
		{
			for (int i = 0; i < a.Count && i < b.Count; i++)
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			return a.Count.CompareTo(b.Count);
		}
	}
}
