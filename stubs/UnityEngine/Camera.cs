// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A view into the world from its transform (world position and rotation; scale is not used), looking
	/// along its forward (+z) axis over the whole screen. Perspective (vertical fieldOfView in degrees) or
	/// orthographic (orthographicSize is half the view's height). Screen points are in pixels from the
	/// bottom-left corner; their z is the distance in front of the camera. Nothing is drawn.
	/// </summary>
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;

		/// <summary>The first enabled camera tagged "MainCamera" on an active object; null when there is none.</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in Engine.FindObjects(typeof(Camera), false))
				{
					Camera c = (Camera)o;
					if (c.m_Enabled && c.m_GameObject.m_Tag == "MainCamera" && c.m_GameObject.activeInHierarchy) return c;
				}
				return null;
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		/// <summary>Width over height of the view.</summary>
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		/// <summary>Half the view's size (x, y) at a distance in front of the camera.</summary>
		Vector2 HalfSizeAt(float distance)
		{
			float halfHeight = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		/// <summary>Whether a world point lies in the view: in front of the near clip plane, within its edges.</summary>
		internal bool Sees(Vector3 world)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (world - t.position);
			if (v.z < nearClipPlane) return false;
			Vector2 half = HalfSizeAt(v.z);
			return Math.Abs(v.x) <= half.x && Math.Abs(v.y) <= half.y;
		}

		/// <summary>From pixels to -1..1 across the view.</summary>
		Vector2 ToNormalized(Vector3 screen)
		{
			float w = Math.Max(1, pixelWidth), h = Math.Max(1, pixelHeight);
			return new Vector2(screen.x / w * 2f - 1f, screen.y / h * 2f - 1f);
		}

		/// <summary>A point given in the camera's frame (x right, y up, z forward) in the world.</summary>
		Vector3 FromView(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		/// <summary>The screen point at z units in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 n = ToNormalized(position);
			Vector2 half = HalfSizeAt(position.z);
			return FromView(new Vector3(n.x * half.x, n.y * half.y, position.z));
		}

		/// <summary>The ray from the near clip plane through the screen point (along forward for an orthographic camera).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector2 n = ToNormalized(position);
			Vector2 half = HalfSizeAt(nearClipPlane);
			Vector3 onNear = FromView(new Vector3(n.x * half.x, n.y * half.y, nearClipPlane));
			if (orthographic) return new Ray(onNear, transform.forward);
			return new Ray(onNear, onNear - transform.position);
		}
	}

	/// <summary>A screen size and refresh rate, shown as "1920 x 1080 @ 60Hz".</summary>
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	/// <summary>
	/// The screen: 1920 x 1080 at 60 Hz, full screen, by default; the host sets the size and the list of
	/// supported resolutions through StandIn.SetScreen and StandIn.SetScreenResolutions. SetResolution
	/// takes effect at once. Reset restores the defaults.
	/// </summary>
	public static class Screen
	{
		const int DefaultWidth = 1920, DefaultHeight = 1080, DefaultRefreshRate = 60;

		static int s_Width, s_Height, s_RefreshRate;
		static bool s_FullScreen;
		static readonly List<Resolution> s_Resolutions = new List<Resolution>();

		static Screen()
		{
			ResetScreen();
			StandIn.Resetting += ResetScreen;
		}

		static void ResetScreen()
		{
			s_Width = DefaultWidth;
			s_Height = DefaultHeight;
			s_RefreshRate = DefaultRefreshRate;
			s_FullScreen = true;
			s_Resolutions.Clear();
			s_Resolutions.Add(new Resolution { width = 1280, height = 720, refreshRate = DefaultRefreshRate });
			s_Resolutions.Add(new Resolution { width = 1920, height = 1080, refreshRate = DefaultRefreshRate });
		}

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }

		public static bool fullScreen
		{
			get { return s_FullScreen; }
			set { s_FullScreen = value; }
		}

		public static Resolution currentResolution
		{
			get { return new Resolution { width = s_Width, height = s_Height, refreshRate = s_RefreshRate }; }
		}

		/// <summary>The supported resolutions, smallest first.</summary>
		public static Resolution[] resolutions { get { return s_Resolutions.ToArray(); } }

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			if (width > 0 && height > 0)
			{
				s_Width = width;
				s_Height = height;
			}
			if (preferredRefreshRate > 0) s_RefreshRate = preferredRefreshRate;
			s_FullScreen = fullscreen;
		}

		internal static void SetSize(int width, int height)
		{
			if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException("width", "A screen needs a positive width and height.");
			s_Width = width;
			s_Height = height;
		}

		internal static void SetResolutions(Resolution[] list)
		{
			s_Resolutions.Clear();
			if (list != null) s_Resolutions.AddRange(list);
			s_Resolutions.Sort((a, b) => a.width != b.width ? a.width.CompareTo(b.width) : a.height != b.height ? a.height.CompareTo(b.height) : a.refreshRate.CompareTo(b.refreshRate));
		}
	}
}
