// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>A UI element that would be drawn with a colour; it lives on a RectTransform.</summary>
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	/// <summary>A UI label: only its text, size and alignment are kept.</summary>
	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment = TextAnchor.UpperLeft;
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

	/// <summary>A UI picture showing a texture.</summary>
	public class RawImage : Graphic
	{
		public Texture texture;
	}

	/// <summary>Scales a canvas to the screen; nothing is drawn, so it keeps nothing.</summary>
	public class CanvasScaler : Behaviour
	{
	}

	/// <summary>A control the player can use while it is interactable.</summary>
	public class Selectable : Behaviour
	{
		public bool interactable = true;

		/// <summary>Makes this the selected object of the current EventSystem.</summary>
		public virtual void Select()
		{
			EventSystem.current?.SetSelectedGameObject(gameObject);
		}
	}

	/// <summary>A button: a click (see StandIn.Click) raises onClick while it is interactable.</summary>
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && interactable)
				onClick.Invoke();
		}
	}

	/// <summary>An on/off switch; within a ToggleGroup, turning one on turns the others off, and a click does not turn the one that is on off.</summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool m_IsOn;
		ToggleGroup m_Group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				if (value && m_Group != null)
					m_Group.NotifyToggleOn(this);
				onValueChanged.Invoke(value);
			}
		}

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
					m_Group.m_Toggles.Remove(this);
				m_Group = value;
				if (m_Group != null)
				{
					m_Group.m_Toggles.Add(this);
					if (m_IsOn)
						m_Group.NotifyToggleOn(this);
				}
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!isActiveAndEnabled || !interactable)
				return;
			if (m_IsOn && m_Group != null)
				return;
			isOn = !isOn;
		}
	}

	/// <summary>Keeps at most one of its toggles on.</summary>
	public class ToggleGroup : Behaviour
	{
		internal readonly List<Toggle> m_Toggles = new List<Toggle>();

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in m_Toggles.ToArray())
				if (other != toggle)
					other.isOn = false;
		}

		public IEnumerable<Toggle> ActiveToggles()
		{
			return m_Toggles.Where(t => t.isOn);
		}
	}

	/// <summary>A value between minValue and maxValue; a change raises onValueChanged.</summary>
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_Value;

		public float minValue = 0f;
		public float maxValue = 1f;
		public SliderEvent onValueChanged = new SliderEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == v)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A scroll bar's position from 0 to 1; a change raises onValueChanged.</summary>
	public class Scrollbar : Selectable
	{
		public class ScrollEvent : UnityEvent<float>
		{
		}

		float m_Value;

		public ScrollEvent onValueChanged = new ScrollEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A list of options of which one, by index, is chosen; a change raises onValueChanged.</summary>
	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public Sprite image;

			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}

		public class DropdownEvent : UnityEvent<int>
		{
		}

		int m_Value;

		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
				if (m_Value == v)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A text box: typing (setting text) shows in its textComponent and raises onValueChanged; it has the focus while activated.</summary>
	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		string m_Text = "";
		bool m_Focused;

		public Text textComponent;
		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_Text == v)
					return;
				m_Text = v;
				if (textComponent != null)
					textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}

		public bool isFocused { get { return m_Focused; } }

		public void ActivateInputField() { m_Focused = isActiveAndEnabled && interactable; }
		public void DeactivateInputField() { m_Focused = false; }
	}

	/// <summary>Lays out its children at the end of each frame; nothing is drawn, so the preferred size is what the host sets.</summary>
	public abstract class LayoutGroup : Behaviour
	{
		public RectOffset padding = new RectOffset();
		public float preferredWidth { get; set; }
		public float preferredHeight { get; set; }

		void LateUpdate() { SetLayout(); }

		internal virtual void SetLayout() { }
	}

	public class GridLayoutGroup : LayoutGroup
	{
	}

	/// <summary>Places its active children one after another from its upper left corner, inside its
	/// padding and with spacing between them; the children keep their sizes.</summary>
	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;

		internal void SetChildrenAlongAxis(bool vertical)
		{
			RectTransform rect = (RectTransform)transform;
			float x = padding.left - rect.pivot.x * rect.sizeDelta.x, y = (1f - rect.pivot.y) * rect.sizeDelta.y - padding.top;
			foreach (Transform t in transform)
			{
				RectTransform child = t as RectTransform;
				if (child == null || !child.gameObject.activeSelf)
					continue;
				Vector2 size = child.sizeDelta;
				child.localPosition = new Vector3(x + child.pivot.x * size.x, y - (1f - child.pivot.y) * size.y, child.localPosition.z);
				if (vertical)
					y -= size.y + spacing;
				else
					x += size.x + spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override void SetLayout() { SetChildrenAlongAxis(false); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override void SetLayout() { SetChildrenAlongAxis(true); }
	}

	/// <summary>Lays out a layout group at once.</summary>
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			LayoutGroup group = layoutRoot == null ? null : layoutRoot.GetComponent<LayoutGroup>();
			if (group != null)
				group.SetLayout();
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
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	/// <summary>The root of a UI: its render mode and drawing order are kept; nothing is drawn.</summary>
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public int sortingOrder;
	}

	/// <summary>The space kept inside a layout group's edges, in pixels.</summary>
	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
	}

	/// <summary>Text shown in the 3D world: only its text is kept.</summary>
	public class TextMesh : Component
	{
		public string text = "";
	}

	/// <summary>Screen-point tests on RectTransforms: a rect spans sizeDelta around its position, placed by its pivot.</summary>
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

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			if (rect == null)
				return false;
			Vector3 p = rect.position;
			Vector2 size = rect.sizeDelta;
			float left = p.x - rect.pivot.x * size.x, bottom = p.y - rect.pivot.y * size.y;
			return screenPoint.x >= left && screenPoint.x <= left + size.x && screenPoint.y >= bottom && screenPoint.y <= bottom + size.y;
		}
	}
}
