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

	/// <summary>A sound: only its name and length matter here; it holds no samples.</summary>
	public class AudioClip : Object
	{
		float m_Length;

		/// <summary>Length in seconds.</summary>
		public float length { get { return m_Length; } }

		/// <summary>A clip of lengthSamples samples at frequency samples a second (so that many seconds long).</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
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
