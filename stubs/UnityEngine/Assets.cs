// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System;

namespace UnityEngine
{
	/// <summary>An image; nothing is loaded or drawn.</summary>
	public class Texture : Object
	{
	}

	/// <summary>A 2D image used by UI and sprite renderers; nothing is drawn.</summary>
	public class Sprite : Object
	{
	}

	/// <summary>A sound: only its length matters here; a clip holds no samples, so its length is 0.</summary>
	public class AudioClip : Object
	{
		/// <summary>Length in seconds.</summary>
		public float length { get { return 0f; } }
	}

	/// <summary>A surface description: a main colour and a main texture offset and tiling.</summary>
	public class Material : Object
	{
		public Material() { }

		/// <summary>A copy of source: its name, colour, texture offset and scale.</summary>
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
		}

		public Color color { get; set; } = Color.white;
		public Vector2 mainTextureOffset { get; set; } = Vector2.zero;
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
	}
}

namespace UnityEngine.Audio
{
	/// <summary>A mixer group that audio sources play through; nothing is mixed.</summary>
	public class AudioMixerGroup : Object
	{
	}
}
