using System.Collections.Generic;
using EldeVia.Audio;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;
using EldeVia.RPG.Combat;

namespace EldeVia.RPG.Abilities {
	/// <summary>
	/// Runs when an ability is being warmed up. Plays audio and animations.
	/// </summary>
	[CATAllowSubObjects(typeof(CATAction))]
	public class WarmupStage : CATYieldAction {
		#region Fields

		/// <summary>
		/// The duration of the warmup.
		/// </summary>
		[Tooltip("The duration of the warmup.")]
		public FloatValue duration;

		#region Sound

		/// <summary>
		/// The game object to attach sounds to.
		/// </summary>
		[Header("Sound")]
		[Tooltip("The game object to attach sounds to.")]
		public CATarget soundTarget = new CATarget();

		/// <summary>
		/// The mixer group to use.
		/// </summary>
		[Tooltip("The mixer group to use.")]
		public AudioMixerGroupValue audioMixerGroup;

		/// <summary>
		/// Audio options.
		/// </summary>
		[Tooltip("Audio options.")]
		public AudioSourceOptions audioSourceOptions;

		/// <summary>
		/// Sound to play during the warmup.
		/// </summary>
		[Tooltip("Sound to play when buying")]
		public AudioClipValue warmupSound;

		/// <summary>
		/// Loop the sound
		/// </summary>
		[Tooltip("Loop the sound")]
		public BoolValue loopSound;

		#endregion

		#region Animation

		/// <summary>
		/// The game object with an Animator to set animations on.
		/// </summary>
		[Tooltip("The game object with an Animator to set animations on.")]
		public CATarget animationTarget = new CATarget();

		/// <summary>
		/// The animation parameter to set on the animation target when warming up.
		/// </summary>
		[Header("Animation")]
		[Tooltip("The animation parameter to set on the animation target when warming up.")]
		public StringValue animationParameter;
		#endregion
		#endregion

		#region CAT Properties

		/// <summary>
		/// Gets all children that are of type CATAction.
		/// </summary>
		public List<CATAction> Actions { get { return FilterChildren<CATAction>(); } }

		#endregion

		#region CAT Methods

		/// <summary>
		/// The CAT action. Runs independently on a Coroutine.
		/// </summary>
		/// <returns>An IEnumerator used for yielding items.</returns>
		protected override System.Collections.IEnumerator DoAction(CATContext context) {
			#region Sound

			// Every player started here is kept so it can be stopped once the cast check finishes.
			var players = new List<AudioPlayer>();
			var clip = warmupSound.GetValue(context);
			if (clip != null) {
				var conductor = Conductor.GetConductor();
				if (conductor != null) {
					var asvc = conductor.GetLocalServiceByInterface<IAudioService>();
					if (asvc != null) {
						soundTarget.WithTargets(context, obj => {
							var player = asvc.PlayClip(clip, obj, audioMixerGroup.GetValue(context), audioSourceOptions);
							if (player != null) {
								players.Add(player);
							}
						});

						// With no sound target the clip is played without a host object, so the
						// warmup still has sound.
						if (soundTarget.type == CATargetType.None) {
							var player = asvc.PlayClip(clip, audioMixerGroup.GetValue(context), audioSourceOptions);
							if (player != null) {
								players.Add(player);
							}
						}
					}
				}
			}
			
			// Looping is set after playback starts, on each player that was returned.
			if (loopSound.GetValue(context)) {
				for (int i = 0; i < players.Count; i++) {
					players[i].Player.loop = true;
				}
			}

    		#endregion

    		#region Animation
			
			var animParam = animationParameter.GetValue(context);
			// An empty or missing parameter skips animation both here and at the end of the
			// warmup.
			if (!string.IsNullOrEmpty(animParam)) {
				animationTarget.WithTargets(context, obj => {
					var anim = obj.GetComponent<Animator>();
					// Animators lacking the parameter are skipped rather than set.
					if (anim != null && anim.HasParameter(animParam)) {
						anim.SetFloat(animParam, 1f);
					}
				});
			}

    		#endregion

			//run actions while waiting
			yield return RunActions(Actions, context);

			//wait for the warmup duration
			yield return new WaitForSeconds(duration.GetValue(context));

			// Child actions run only for the warmup duration and are stopped before the cast
			// check.
			StopTheseActions(Actions);
			
			//after the warmup is done, check if we can cast
			//this lets us handle things like cooldowns and magic points
			var abil = (context.scope["Ability"] as AbilityValue).GetValue(context);
			// The cast check comes after the wait so that cooldowns or costs that changed during
			// the warmup are seen.
			var dfrd = abil.CanCastInternal(context);
			yield return dfrd;

			#region Sound

			// Sound and animation are reset whether or not the cast can go ahead.
			for (int i = 0; i < players.Count; i++) {
				players[i].Stop();
			}

			#endregion

			#region Animation

			if (!string.IsNullOrEmpty(animParam)) {
				animationTarget.WithTargets(context, obj => {
					var anim = obj.GetComponent<Animator>();
					if (anim != null && anim.HasParameter(animParam)) {
						anim.SetFloat(animParam, 0f);
					}
				});
			}

    		#endregion

			// The check's result is expected to be a bool; a false result cancels the ability
			// after cleanup.
			if (!(bool)dfrd.result) {
				//if we can't cast, cancel the ability
				abil.Cancel();
			}
		}
		
		/// <summary>
		/// Checks the scene for any potential problems. GUI Only.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var output = base.Validate();

			// A parent Ability is required, matching the "Ability" scope value read in DoAction.
			if (transform.parent == null || transform.parent.GetComponent<Ability>() == null) {
				output.Add(ValidationResult.Error(this, string.Empty, "Must have an Ability as a parent."));
			}

			output.AddRange(ValidateField("duration"));
			#region Sound

			output.AddRange(ValidateField("soundTarget"));
			output.AddRange(ValidateField("audioMixerGroup"));
			output.AddRange(ValidateField("warmupSound"));
			output.AddRange(ValidateField("loopSound"));

    		#endregion

			return output;
		}
			
		#endregion
	}
}
