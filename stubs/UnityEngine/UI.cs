// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>A UI element that would be drawn with a colour.</summary>
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	/// <summary>A UI label: only its text is kept.</summary>
	public class Text : Graphic
	{
		public string text = "";
	}

	/// <summary>Lays out its children; nothing is drawn, so the preferred size is what the host sets.</summary>
	public abstract class LayoutGroup : Behaviour
	{
		public float preferredWidth { get; set; }
		public float preferredHeight { get; set; }
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	/// <summary>Lays out a layout group at once; with nothing drawn there is nothing to do.</summary>
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}

	/// <summary>A scroll view: setting its normalized position reports the change to onValueChanged.</summary>
	public class ScrollRect : Behaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		Vector2 position = new Vector2(0f, 1f);

		public ScrollRectEvent onValueChanged = new ScrollRectEvent();

		public Vector2 normalizedPosition
		{
			get { return position; }
			set
			{
				if (position == value)
					return;
				position = value;
				onValueChanged.Invoke(position);
			}
		}
	}
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>The screen point in the rectangle's local space: with no camera (a screen-space overlay
		/// canvas) world units are pixels; with one, where its ray through the point meets the rectangle's
		/// plane (false when it does not).</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world = screenPoint;
			if (cam != null)
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				float along = Vector3.Dot(rect.forward, ray.direction);
				if (Math.Abs(along) < 1e-6f) return false;
				world = ray.origin + ray.direction * (Vector3.Dot(rect.forward, rect.position - ray.origin) / along);
			}
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
	}
}
