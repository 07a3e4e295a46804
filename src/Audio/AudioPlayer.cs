using UnityEngine;

namespace EldeVia.Audio
{
	/// <summary>
	/// A clip being played by the audio service, on its own AudioSource.
	/// </summary>
	public class AudioPlayer
	{
		/// <summary>
		/// The AudioSource that plays the clip.
		/// </summary>
		public AudioSource Player;

		/// <summary>
		/// Stops the clip.
		/// </summary>
		public void Stop()
		{
			if (Player != null) Player.Stop();
		}
	}
}
