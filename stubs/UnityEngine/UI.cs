// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	/// <summary>A UI element that would be drawn with a colour.</summary>
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	/// <summary>A UI label: only its text and size are kept.</summary>
	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	/// <summary>A UI picture: its sprite and how much of it is filled.</summary>
	public class Image : Graphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite;

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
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
