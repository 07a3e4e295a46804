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

	/// <summary>
	/// A sound: only its length matters here (samples / frequency seconds). Make one with
	/// AudioClip.Create(name, lengthSamples, channels, frequency, stream).
	/// </summary>
	public class AudioClip : Object
	{
		int m_Samples;
		int m_Channels = 1;
		int m_Frequency = 44100;

		public int samples { get { return m_Samples; } }
		public int channels { get { return m_Channels; } }
		public int frequency { get { return m_Frequency; } }

		/// <summary>Length in seconds.</summary>
		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples < 0) throw new ArgumentException("Length of created clip must be larger than 0");
			if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
			if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Channels = channels;
			clip.m_Frequency = frequency;
			return clip;
		}
	}

	/// <summary>A surface description: a main colour and a main texture with its offset and tiling.</summary>
	public class Material : Object
	{
		public Material() { }

		/// <summary>A copy of the source's properties.</summary>
		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			mainTextureOffset = source.mainTextureOffset;
			mainTextureScale = source.mainTextureScale;
		}

		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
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
