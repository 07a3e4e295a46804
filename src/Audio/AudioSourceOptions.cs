using System;

namespace EldeVia.Audio
{
	/// <summary>
	/// How the audio service sets up the source that plays a clip.
	/// </summary>
	[Serializable]
	public class AudioSourceOptions
	{
		public bool loop;
	}
}
