using UnityEngine;

namespace EldeVia.Audio
{
	/// <summary>
	/// The handle of a clip that the audio service plays: the pooled AudioSource it plays on.
	/// </summary>
	public class AudioPlayer
	{
		public AudioSource Player;

		public AudioPlayer(AudioSource player)
		{
			Player = player;
		}

		/// <summary>
		/// Stops the clip; its source goes back to the pool.
		/// </summary>
		public void Stop()
		{
			Player.Stop();
		}
	}
}
