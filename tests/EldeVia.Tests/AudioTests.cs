/*
 * Tests audio playback through the audio service and the sound actions. Clips are created in
 * memory with AudioClip.Create, so a clip's length is its samples divided by its frequency: 44100
 * samples at 44100 Hz last 1 s, 88200 last 2 s and 441000 last 10 s. Each test builds a state
 * machine with named states, attaches actions as children of those states and lets a few frames
 * pass so everything starts. It then switches state to run the actions and checks the sources,
 * their volume and pitch, and AudioListener.volume over simulated time.
 */
using System.Linq;
using UnityEngine;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Name;
using Xunit;

namespace EldeVia.Tests
{
	public class AudioTests
	{
		/// <summary>
		/// Builds a context owned by the machine's object, used for every ChangeState here.
		/// </summary>
		static CATContext Context(StateMachine machine) { return new CATContext(machine.gameObject); }

		[Fact]
		public void PlayAudioClipPlaysOnAPooledSourceAtTheTargetAndAsMusicUntilTheMusicIsStopped()
		{
			Conductor conductor = Scene.Start(typeof(NameService), typeof(AudioService));
			AudioService service = conductor.GetComponentInChildren<AudioService>();
			AudioClip horn = AudioClip.Create("Horn", 44100, 1, 44100, false);
			AudioClip song = AudioClip.Create("Song", 441000, 2, 44100, false);
			GameObject stage = new GameObject("Stage");
			stage.transform.position = new Vector3(4f, 0f, 2f);
			StateMachine bard = ConditionTriggerTests.Machine("Bard", "Idle", "Play", "Quiet");
			GameObject play = bard.transform.Find("Play").gameObject;
			// The horn plays at the Stage object's position; the song is flagged as music and is
			// expected to loop on a source of its own.
			PlayAudioClipAction sound = Scene.Child<PlayAudioClipAction>(play, "Horn");
			sound.audioClip.value = horn;
			sound.target = new CATarget(CATargetType.Named, "Stage");
			PlayAudioClipAction music = Scene.Child<PlayAudioClipAction>(play, "Song");
			music.audioClip.value = song;
			music.isMusic.value = true;
			Scene.Child<StopBackgroundMusicAction>(bard.transform.Find("Quiet").gameObject, "Hush");
			// Three frames let the service and the machine start before the first state change.
			StandIn.RunFrames(3);

			bard.ChangeState("Play", Context(bard));
			StandIn.Step();
			// Single throws unless exactly one pooled source holds each clip, so this also checks
			// that each clip got its own source.
			AudioSource hornSource = service.GetComponentsInChildren<AudioSource>().Single(s => s.clip == horn);
			AudioSource songSource = service.GetComponentsInChildren<AudioSource>().Single(s => s.clip == song);
			Assert.True(hornSource.isPlaying && songSource.isPlaying && songSource.loop);
			Assert.Equal(stage.transform.position, hornSource.transform.position);

			// Mute and MusicVolume apply to what plays.
			service.Mute = true;
			service.MusicVolume = 0.25f;
			Assert.True(hornSource.mute && songSource.mute);
			Assert.Equal(0.25f, songSource.volume);

			// After 1.1 s the 1 s horn has ended while the looping 10 s song still plays.
			StandIn.RunSeconds(1.1f);
			Assert.False(hornSource.isPlaying);
			Assert.True(songSource.isPlaying);

			bard.ChangeState("Quiet", Context(bard));
			StandIn.Step();
			Assert.False(songSource.isPlaying);
		}

		[Fact]
		public void PlaySoundPlaysTheClipOnTheTargetForItsLengthAndTellsTheTargetsManagers()
		{
			Scene.Start(typeof(NameService));
			AudioClip bell = AudioClip.Create("Bell", 88200, 1, 44100, false);
			StateMachine tower = ConditionTriggerTests.Machine("Tower", "Idle", "Ring", "Done");
			GameObject ring = tower.transform.Find("Ring").gameObject;
			// With an Owner target the sound plays on the tower itself, where an AudioSource is
			// then found.
			PlaySoundAction play = Scene.Child<PlaySoundAction>(ring, "Bell");
			play.target = new CATarget(CATargetType.Owner);
			play.clip.value = bell;
			play.pitch.value = 1f;
			int sounds = 0;
			// OnMakeSound events on the tower are counted; each PlaySoundAction run should raise
			// one.
			tower.Subscribe("OnMakeSound", evt => sounds++);
			StandIn.RunFrames(3);

			tower.ChangeState("Ring", Context(tower));
			AudioSource source = tower.GetComponent<AudioSource>();
			Assert.True(source.isPlaying);
			// The clip and the event both start within the ChangeState call, with no step needed.
			Assert.Equal(1, sounds);
			StandIn.RunSeconds(1.5f);
			// The 2 s bell still plays at 1.5 s with the action running; by 2.1 s both have ended.
			Assert.True(play.IsRunning && source.isPlaying);
			StandIn.RunSeconds(0.6f);
			Assert.False(play.IsRunning || source.isPlaying);

			// With no clip given nor on the target's source, it still tells the managers and ends.
			source.clip = null;
			Scene.Child<PlaySoundAction>(tower.transform.Find("Done").gameObject, "Silence").target = new CATarget(CATargetType.Owner);
			tower.ChangeState("Done", Context(tower));
			StandIn.Step();
			// The second event comes from the run without a clip.
			Assert.Equal(2, sounds);
		}

		[Fact]
		public void StopVolumePitchAndGameVolumeActionsChangeWhatPlays()
		{
			Scene.Start(typeof(NameService));
			StateMachine radio = ConditionTriggerTests.Machine("Radio", "Idle", "Fade", "Off");
			AudioSource source = radio.gameObject.AddComponent<AudioSource>();
			source.clip = AudioClip.Create("News", 441000, 1, 44100, false);
			GameObject fade = radio.transform.Find("Fade").gameObject;
			SetSoundVolumeAction volume = Scene.Child<SetSoundVolumeAction>(fade, "Volume");
			volume.target = new CATarget(CATargetType.Owner);
			volume.volume.value = 0.2f;
			volume.duration.value = 1f;
			SetSoundPitchAction pitch = Scene.Child<SetSoundPitchAction>(fade, "Pitch");
			pitch.target = new CATarget(CATargetType.Owner);
			pitch.pitch.value = 2f;
			pitch.duration.value = 1f;
			SetGameVolumeAction game = Scene.Child<SetGameVolumeAction>(fade, "Game");
			game.volume.value = 0.5f;
			game.duration.value = 1f;
			Scene.Child<StopSoundAction>(radio.transform.Find("Off").gameObject, "Silence").target = new CATarget(CATargetType.Owner);
			StandIn.RunFrames(3);
			source.Play();

			// Each fade runs over 1 s starting from 1, so at 0.5 s the volume heading to 0.2 is
			// near 0.6, the listener heading to 0.5 is near 0.75, and the pitch heading to 2 is
			// near 1.5.
			radio.ChangeState("Fade", Context(radio));
			// Right after the change nothing has moved yet.
			Assert.Equal((1f, 1f), (source.volume, source.pitch));
			StandIn.RunSeconds(0.5f);
			Assert.InRange(source.volume, 0.5f, 0.7f);
			Assert.InRange(AudioListener.volume, 0.7f, 0.8f);
			Assert.InRange(source.pitch, 1.4f, 1.6f);
			StandIn.RunSeconds(0.6f);
			// After 1.1 s the fades are done and hold their end values exactly.
			Assert.Equal(0.2f, source.volume);
			Assert.Equal(2f, source.pitch);
			Assert.Equal(0.5f, AudioListener.volume);

			radio.ChangeState("Off", Context(radio));
			StandIn.Step();
			Assert.False(source.isPlaying);
		}

		[Fact]
		public void RevertingVolumePitchAndGameVolumeHoldTheirValueUntilTheStateIsLeft()
		{
			Scene.Start(typeof(NameService));
			// The game volume target is read from a global float of 0.4 rather than given as a
			// literal.
			ValueHolder.Globals["duck_A23"] = new FloatValue(0.4f);
			StateMachine radio = ConditionTriggerTests.Machine("Radio", "Idle", "Duck", "Off");
			AudioSource source = radio.gameObject.AddComponent<AudioSource>();
			GameObject duck = radio.transform.Find("Duck").gameObject;
			SetSoundVolumeAction volume = Scene.Child<SetSoundVolumeAction>(duck, "Volume");
			volume.target = new CATarget(CATargetType.Owner);
			volume.volume.value = 0.2f;
			volume.revertOnStop = true;
			SetSoundPitchAction pitch = Scene.Child<SetSoundPitchAction>(duck, "Pitch");
			pitch.target = new CATarget(CATargetType.Owner);
			pitch.pitch.value = 2f;
			pitch.duration.value = 1f;
			pitch.revertOnStop = true;
			SetGameVolumeAction game = Scene.Child<SetGameVolumeAction>(duck, "Game");
			game.volume = ValueTests.Named<FloatValue>(CATargetType.Global, "duck_A23");
			game.duration.value = 1f;
			game.revertOnStop = true;
			StandIn.RunFrames(3);

			radio.ChangeState("Duck", Context(radio));
			StandIn.RunSeconds(1.5f);
			Assert.Equal((0.2f, 2f), (source.volume, source.pitch));
			// Compared to three decimal places, since the faded listener volume need not land
			// exactly on 0.4.
			Assert.Equal(0.4f, AudioListener.volume, 3);

			radio.ChangeState("Off", Context(radio));
			// Leaving Duck restores all three to 1 within the ChangeState call, with no step.
			Assert.Equal((1f, 1f, 1f), (source.volume, source.pitch, AudioListener.volume));
		}

		[Fact]
		public void VolumeAndPitchFadeOverAReferencedDurationAndStayRevertedWhenStoppedMidway()
		{
			Scene.Start(typeof(NameService));
			// A 2 s duration read from a global and shared by both fades.
			ValueHolder.Globals["fade_I34"] = new FloatValue(2f);
			StateMachine radio = ConditionTriggerTests.Machine("Radio", "Idle", "Fade", "Off");
			AudioSource source = radio.gameObject.AddComponent<AudioSource>();
			GameObject fade = radio.transform.Find("Fade").gameObject;
			SetSoundVolumeAction volume = Scene.Child<SetSoundVolumeAction>(fade, "Volume");
			volume.target = new CATarget(CATargetType.Owner);
			volume.volume.value = 0.2f;
			volume.duration = ValueTests.Named<FloatValue>(CATargetType.Global, "fade_I34");
			volume.revertOnStop = true;
			SetSoundPitchAction pitch = Scene.Child<SetSoundPitchAction>(fade, "Pitch");
			pitch.target = new CATarget(CATargetType.Owner);
			pitch.pitch.value = 2f;
			pitch.duration = ValueTests.Named<FloatValue>(CATargetType.Global, "fade_I34");
			pitch.revertOnStop = true;
			StandIn.RunFrames(3);

			radio.ChangeState("Fade", Context(radio));
			StandIn.RunSeconds(1f);
			// Halfway through 2 s, the volume heading from 1 to 0.2 is near 0.6 and the pitch
			// heading to 2 is near 1.5.
			Assert.InRange(source.volume, 0.5f, 0.7f);
			Assert.InRange(source.pitch, 1.4f, 1.6f);

			// Stopped midway, both revert to 1 and stay there over the next frames instead of
			// resuming the fade.
			radio.ChangeState("Off", Context(radio));
			StandIn.RunFrames(3);
			Assert.Equal((1f, 1f), (source.volume, source.pitch));
		}

		[Fact]
		public void ThePoolHandsOutFreeSourcesGrowsWhenAllPlayAndLoopsWhenTheOptionsSaySo()
		{
			Conductor conductor = Scene.NewConductor();
			AudioService service = Scene.AddService<AudioService>(conductor);
			service.configuration = ScriptableObject.CreateInstance<AudioServiceConfiguration>();
			// The pool starts with two sources, one short of the three plays below.
			service.configuration.poolAmount = 2;
			Assert.True(StandIn.RunUntil(() => conductor.Started, 10));
			IAudioService audio = conductor.GetLocalServiceByInterface<IAudioService>();
			AudioClip clip = AudioClip.Create("Step", 44100, 1, 44100, false);

			AudioPlayer first = audio.PlayClip(clip, new AudioSourceOptions { loop = true });
			AudioPlayer second = audio.PlayClip(clip, Vector3.one);
			AudioPlayer third = audio.PlayClip(clip);
			// Three plays on two pooled sources give three distinct players, so the pool grew.
			Assert.Equal(3, new[] { first.Player, second.Player, third.Player }.Distinct().Count());
			StandIn.RunSeconds(1.5f);
			// By 1.5 s the 1 s clip has ended on the non-looping players; only the looping one
			// still plays.
			Assert.True(first.Player.isPlaying);
			Assert.False(second.Player.isPlaying || third.Player.isPlaying);

			audio.StopClip(first);
			Assert.False(first.Player.isPlaying);
			// Once stopped, the first source is free again and is handed out for the next play.
			Assert.Same(first.Player, audio.PlayClip(clip).Player);
		}
	}
}
