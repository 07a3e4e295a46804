/*
 * Plays sound effects on AudioSources created as children of the service, and music on one extra
 * source. Initialize must run before anything else. It supplies a default configuration when none
 * is set and creates the sources, and the other members use music and configuration without null
 * checks. Every PlayClip overload with a clip goes through Play, which takes a source from
 * FreeSource, sets it up and returns an AudioPlayer handle. The mute flag lives on the service and
 * is copied onto every source.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using EldeVia.CAT;

namespace EldeVia.Audio
{
	/// <summary>
	/// Plays clips on a pool of AudioSources under the service (poolAmount of them, copies of the
	/// configuration's audioSourcePrefab, or plain sources when it has none), and music on a source
	/// of its own that loops. A clip takes a source that is not playing; when all are busy the pool
	/// grows by one.
	/// </summary>
	[CATegory("Services")]
	public class AudioService : ServiceBehaviour, IAudioService
	{
		[Tooltip("The pool's size and the source it copies; the defaults when empty.")]
		public AudioServiceConfiguration configuration;

		/// <summary>
		/// This list only grows, because FreeSource appends and nothing removes. Its size is the
		/// most clips that were playing at once, or poolAmount if that is larger.
		/// </summary>
		private List<AudioSource> sources = new List<AudioSource>();
		private AudioSource music;
		/// <summary>
		/// The flag is kept here so that sources created later by NewSource start with the current
		/// setting.
		/// </summary>
		private bool mute;

		public bool Mute {
			get { return mute; }
			set {
				mute = value;
				foreach (AudioSource source in sources) {
					source.mute = value;
				}
				// This line needs Initialize to have run, because the music source is created
				// there.
				music.mute = value;
			}
		}

		public float MusicVolume {
			get { return music.volume; }
			set { music.volume = value; }
		}

		public void Initialize(Conductor conductor)
		{
			if (configuration == null) {
				configuration = ScriptableObject.CreateInstance<AudioServiceConfiguration>();
			}
			// With a poolAmount of 4 this creates "Sound 0" to "Sound 3", and the next source
			// FreeSource adds is "Sound 4".
			for (int i = 0; i < configuration.poolAmount; i++) {
				sources.Add(NewSource("Sound " + i));
			}
			music = NewSource("Music");
			// Play never touches this source, so music always loops.
			music.loop = true;
		}

		public Deferred Stop()
		{
			// Playback stops but the sources stay in place, and none is destroyed.
			foreach (AudioSource source in sources) {
				source.Stop();
			}
			music.Stop();
			return Deferred.Succeed(true);
		}

		private AudioSource NewSource(string name)
		{
			AudioSource source;
			if (configuration.audioSourcePrefab != null) {
				// The name is set because Instantiate gives the copy the prefab's name with
				// "(Clone)" added.
				source = Instantiate(configuration.audioSourcePrefab, transform);
				source.name = name;
			} else {
				GameObject go = new GameObject(name);
				go.transform.SetParent(transform, false);
				source = go.AddComponent<AudioSource>();
			}
			source.mute = mute;
			return source;
		}

		private AudioSource FreeSource()
		{
			foreach (AudioSource source in sources) {
				// The first source that is not playing wins, in list order. A handle from an
				// earlier clip may share this source with the new one.
				if (!source.isPlaying) {
					return source;
				}
			}
			// For example, when all 3 sources are playing, "Sound 3" is added and used.
			AudioSource added = NewSource("Sound " + sources.Count);
			sources.Add(added);
			return added;
		}

		private AudioPlayer Play(AudioClip clip, Vector3? from, AudioMixerGroup mixerGroup, AudioSourceOptions options)
		{
			AudioSource source = FreeSource();
			// With no position, the source stays where its previous clip left it.
			if (from.HasValue) {
				source.transform.position = from.Value;
			}
			source.clip = clip;
			// These assignments overwrite the previous clip's settings; a null group clears the
			// routing.
			source.outputAudioMixerGroup = mixerGroup;
			// Null options means the clip does not loop.
			source.loop = options != null && options.loop;
			source.Play();
			return new AudioPlayer(source);
		}

		public void PlayClip(AudioPlayer ap)
		{
			// This replays whatever clip the handle's source holds now.
			ap.Player.Play();
		}

		public AudioPlayer PlayClip(AudioClip clip) { return Play(clip, null, null, null); }
		/// <summary>
		/// The position is read once at the call, so the source does not follow the GameObject.
		/// </summary>
		public AudioPlayer PlayClip(AudioClip clip, GameObject from) { return Play(clip, from.transform.position, null, null); }
		public AudioPlayer PlayClip(AudioClip clip, Vector3 from) { return Play(clip, from, null, null); }
		public AudioPlayer PlayClip(AudioClip clip, AudioMixerGroup mixerGroup) { return Play(clip, null, mixerGroup, null); }
		public AudioPlayer PlayClip(AudioClip clip, GameObject from, AudioMixerGroup mixerGroup) { return Play(clip, from.transform.position, mixerGroup, null); }
		public AudioPlayer PlayClip(AudioClip clip, Vector3 from, AudioMixerGroup mixerGroup) { return Play(clip, from, mixerGroup, null); }
		public AudioPlayer PlayClip(AudioClip clip, AudioSourceOptions options) { return Play(clip, null, null, options); }
		public AudioPlayer PlayClip(AudioClip clip, GameObject from, AudioSourceOptions options) { return Play(clip, from.transform.position, null, options); }
		public AudioPlayer PlayClip(AudioClip clip, Vector3 from, AudioSourceOptions options) { return Play(clip, from, null, options); }
		public AudioPlayer PlayClip(AudioClip clip, AudioMixerGroup mixerGroup, AudioSourceOptions options) { return Play(clip, null, mixerGroup, options); }
		public AudioPlayer PlayClip(AudioClip clip, GameObject from, AudioMixerGroup mixerGroup, AudioSourceOptions options) { return Play(clip, from.transform.position, mixerGroup, options); }
		public AudioPlayer PlayClip(AudioClip clip, Vector3 from, AudioMixerGroup mixerGroup, AudioSourceOptions options) { return Play(clip, from, mixerGroup, options); }

		public void PlayMusic(AudioClip clip)
		{
			PlayMusic(clip, null);
		}

		/// <summary>
		/// The new clip replaces the music that plays.
		/// </summary>
		public void PlayMusic(AudioClip clip, AudioMixerGroup mixerGroup)
		{
			// Assigning the clip and calling Play restarts the music from its beginning.
			music.clip = clip;
			music.outputAudioMixerGroup = mixerGroup;
			music.Play();
		}

		public void StopMusic()
		{
			music.Stop();
		}

		public void StopClip(AudioPlayer ap)
		{
			ap.Stop();
		}
	}
}
