using System;

namespace EldeVia.Audio
{
	/// <summary>
	/// Settings given to the AudioSource that plays a clip.
	/// </summary>
	[Serializable]
	public class AudioSourceOptions
	{
		/// <summary>
		/// Play the clip over and over until it is stopped.
		/// </summary>
		public bool loop;
	}
}
