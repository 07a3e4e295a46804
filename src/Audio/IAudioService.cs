/*
 * Service contract for sound: a global mute flag, a music volume, one-shot clips and a music
 * channel. The PlayClip overloads cover each combination of an optional source (GameObject or
 * world position), mixer group and AudioSourceOptions. All but the first return an AudioPlayer,
 * which StopClip takes to halt that clip. The first overload plays an AudioPlayer the caller
 * already holds.
 */
using UnityEngine;
using UnityEngine.Audio;

using EldeVia.CAT;

namespace EldeVia.Audio {
	public interface IAudioService : IService {
		bool Mute { get; set; }
		float MusicVolume { get; set; }

		void PlayClip(AudioPlayer ap);
		AudioPlayer PlayClip(AudioClip clip);
		AudioPlayer PlayClip(AudioClip clip, GameObject from);
		AudioPlayer PlayClip(AudioClip clip, Vector3 from);
		AudioPlayer PlayClip(AudioClip clip, AudioMixerGroup mixerGroup);
		AudioPlayer PlayClip(AudioClip clip, GameObject from, AudioMixerGroup mixerGroup);
		AudioPlayer PlayClip(AudioClip clip, Vector3 from, AudioMixerGroup mixerGroup);
		AudioPlayer PlayClip(AudioClip clip, AudioSourceOptions options);
		AudioPlayer PlayClip(AudioClip clip, GameObject from, AudioSourceOptions options);
		AudioPlayer PlayClip(AudioClip clip, Vector3 from, AudioSourceOptions options);
		AudioPlayer PlayClip(AudioClip clip, AudioMixerGroup mixerGroup, AudioSourceOptions options);
		AudioPlayer PlayClip(AudioClip clip, GameObject from, AudioMixerGroup mixerGroup, AudioSourceOptions options);
		AudioPlayer PlayClip(AudioClip clip, Vector3 from, AudioMixerGroup mixerGroup, AudioSourceOptions options);
		
		void PlayMusic(AudioClip clip);
		void PlayMusic(AudioClip clip, AudioMixerGroup mixerGroup);
		
		void StopMusic();
		void StopClip(AudioPlayer ap);
	}
}
