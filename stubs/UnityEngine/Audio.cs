// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using UnityEngine.Audio;

namespace UnityEngine
{
	/// <summary>
	/// Plays its clip without a sound: Play starts it, and it stops by itself once the clip's length has
	/// passed in frame time (times the pitch), unless it loops.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float panStereo { get; set; }
		public float reverbZoneMix { get; set; } = 1f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		/// <summary>Seconds played of the clip.</summary>
		public float time { get; set; }

		public bool isPlaying { get; private set; }

		public void Play()
		{
			time = 0f;
			isPlaying = clip != null;
		}

		public void Stop()
		{
			isPlaying = false;
			time = 0f;
		}

		void Update()
		{
			if (!isPlaying || clip == null) return;
			time += Time.deltaTime * System.Math.Abs(pitch);
			if (time < clip.length) return;
			if (loop && clip.length > 0f) time %= clip.length;
			else { isPlaying = false; time = 0f; }
		}
	}

	/// <summary>The listener: its volume scales all game audio (nothing is heard).</summary>
	public class AudioListener : Behaviour
	{
		static float s_Volume = 1f;

		static AudioListener()
		{
			StandIn.Resetting += () => s_Volume = 1f;
		}

		public static float volume { get { return s_Volume; } set { s_Volume = value; } }
	}
}
