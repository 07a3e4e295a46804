/*
 * Action that gets the audio service from the conductor and plays either a clip or music, reading
 * each value from the context. It does nothing if no audio service is registered. Validation
 * checks the clip field.
 */
using EldeVia.CAT.Values;
using EldeVia.AssetBundles;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using EldeVia.CAT;

namespace EldeVia.Audio
{

	[CAT.CATegory("Action/Audio")]
	[CAT.CATDescription("Plays an audio clip or background music from the Audio Service.", new string[] { "audioClip: The audio clip to play.", "isMusic: Whether this is a music clip.", "audioMixerGroup: The audio mixer group to use.", "target: If not none, object to play the clip on." })]
	public class PlayAudioClipAction : CATInstantAction
	{
		[Tooltip("The audio clip to play.")]
		public AudioClipValue audioClip;
		[Tooltip("Whether this is a music clip.")]
		public BoolValue isMusic;
		[Tooltip("The audio mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;
		[Tooltip("If not none, object to play the clip on.")]
		public CATarget target = new CATarget(CATargetType.None, null);

		protected override void DoAction(CATContext context)
		{
			IAudioService audio = Conductor.GetConductor().GetLocalServiceByInterface<IAudioService>();
			if (audio == null)
			{
				return;
			}

			AudioClip clip = this.audioClip.GetValue(context);
			bool music = this.isMusic.GetValue(context);
			AudioMixerGroup mixerGroup = this.audioMixerGroup.GetValue(context);
			// A non-music clip plays either with no object or on each GameObject the target
			// resolves to. With no clip and isMusic false, nothing plays.
			if (clip && !music)
			{
				if (this.target.type == CATargetType.None)
				{
					audio.PlayClip(clip, mixerGroup, this.audioSourceOptions);
				}
				else
				{
					this.target.WithTargets(context,
						(GameObject obj) =>
						{
							audio.PlayClip(clip, obj, mixerGroup, this.audioSourceOptions);
						}
					);
				}
			}
			else if (music)
			{
				// The music path ignores target and audioSourceOptions and passes only the clip
				// and mixer group.
				audio.PlayMusic(clip, mixerGroup);
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> result = base.Validate();
			result.AddRange(this.ValidateField("audioClip"));

			// Only a clip with no reference target and no direct value is an error; a referenced
			// clip passes.
			if (this.audioClip.referenceTarget.type == CATargetType.None && !this.audioClip.value)
			{
				result.Add(ValidationResult.Error(this, "AudioClip", "Audio Clip must not be empty."));
			}

			return result;
		}
	}
}
