// Part of the plain stand-in for the Unity engine (stubs/UnityEngine); written from the project's callers.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	/// <summary>
	/// Plays its clip without a sound: Play starts it, and it stops by itself once the clip's length has
	/// passed in frame time (times the pitch), unless it loops. PlayOneShot plays a clip beside it.
	/// </summary>
	public class AudioSource : Behaviour
	{
		readonly List<float> m_OneShots = new List<float>();
		bool m_Playing, m_Paused;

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

		public bool isPlaying { get { return !m_Paused && (m_Playing || m_OneShots.Count > 0); } }

		public void Play()
		{
			time = 0f;
			m_Paused = false;
			m_Playing = clip != null;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_OneShots.Clear();
			time = 0f;
		}

		public void Pause() { m_Paused = true; }
		public void UnPause() { m_Paused = false; }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null) m_OneShots.Add(clip.length);
		}

		void Update()
		{
			if (m_Paused) return;
			float step = Time.deltaTime * System.Math.Abs(pitch);
			for (int i = m_OneShots.Count - 1; i >= 0; i--)
			{
				m_OneShots[i] -= step;
				if (m_OneShots[i] <= 0f) m_OneShots.RemoveAt(i);
			}
			if (!m_Playing || clip == null) return;
			time += step;
			if (time < clip.length) return;
			if (loop && clip.length > 0f) time %= clip.length;
			else { m_Playing = false; time = 0f; }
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
