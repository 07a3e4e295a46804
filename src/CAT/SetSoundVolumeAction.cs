/*
 * Sets the volume of each AudioSource on the resolved targets. It does this instantly when the
 * duration is zero or less, and otherwise blends from each source's starting volume toward the new
 * value once per frame. The starting volumes and their sources are saved in two parallel lists at
 * the start of DoAction, and Stop uses them to restore the volumes when revertOnStop is set. When
 * reverting, the coroutine waits after the final write so the action remains running until it is
 * stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Sound")]
	[CATDescription("Sets the specified volume to the target(s).",
		"target: The object(s) to set the volume of.",
		"volume: The new volume to set.",
		"revertOnStop: When this Action stops, should the previous volume be reverted to the target(s)?")]
	public class SetSoundVolumeAction : CATYieldAction
	{
		[Tooltip("The object(s) to set the volume of.")]
		public CATarget target;
		[Tooltip("The new volume to set. Takes a value from 0.0 to 1.0")]
		public FloatValue volume;
		[Tooltip("The new duration to set. 0 sets the sound instantly while any value greater lerps it to the target volume over duration.")]
		public FloatValue duration;
		[Tooltip("A curve that will evaluate the target original volume to volume over duration. Not used if duration is set to 0.")]
		public AnimationCurve durationCurve = AnimationCurve.Linear(0, 0, 1, 1);
		[Tooltip("When this Action stops, should the previous volume be reverted to the target(s)?")]
		public bool revertOnStop;

		/// <summary>
		/// Index i here belongs to the source at index i of originalTargets.
		/// </summary>
		private List<float> originalValues;
		private List<AudioSource> originalTargets;

		/// <summary>
		/// Continuous only with revertOnStop, since only then must the action wait for Stop.
		/// </summary>
		public override bool IsContinuous => revertOnStop;

		protected override IEnumerator DoAction(CATContext context)
		{
			originalValues = new List<float>();
			originalTargets = new List<AudioSource>();
			// Saves each source's volume, so a fade blends from the saved value.
			target.WithTargets(context, (obj) => {
				AudioSource source = obj.GetComponent<AudioSource>();
				if (source != null)
				{
					originalValues.Add(source.volume);
					originalTargets.Add(source);
				}
			});

			// Nothing to change or restore when no target had an AudioSource.
			if (originalTargets.Count == 0)
			{
				yield break;
			}

			// Duration is read from the context here and again on each frame, so a referenced
			// value is resolved anew during the fade.
			if (duration.GetValue(context) <= 0)
			{
				for (int i = 0; i < originalTargets.Count; i++)
				{
					originalTargets[i].volume = volume.GetValue(context);
				}
				// With revertOnStop the volume is held until the action is stopped.
				while (revertOnStop && IsRunning)
				{
					yield return null;
				}
				yield break;
			}

			float currentTime = 0;
			bool keepGoing = true;
			while (keepGoing && IsRunning)
			{
				yield return null;

				// Stop may have restored the volumes during the frame that just passed, and
				// breaking keeps them from being overwritten.
				if (!IsRunning)
				{
					break;
				}

				currentTime += Time.deltaTime;

				for (int i = 0; i < originalTargets.Count; i++)
				{
					// Example with the linear default curve: duration 4 and currentTime 1 give
					// blend 0.25, so a source going from 0.8 to 0.2 gets 0.65.
					float blend = durationCurve.Evaluate(Mathf.Clamp01(currentTime / duration.GetValue(context)));
					originalTargets[i].volume = Mathf.Lerp(originalValues[i], volume.GetValue(context), blend);
				}

				// The loop ends on the frame where elapsed time reaches the duration, after the
				// clamped blend for that frame has been applied.
				if (currentTime >= duration.GetValue(context))
				{
					keepGoing = false;
				}
			}

			// A stop that reverted keeps the reverted volume.
			if (revertOnStop && !IsRunning)
			{
				yield break;
			}
			// Writes the exact target volume when the loop ended by time or by a stop without revert.
			for (int i = 0; i < originalTargets.Count; i++)
			{
				originalTargets[i].volume = volume.GetValue(context);
			}
			while (revertOnStop && IsRunning)
			{
				yield return null;
			}
		}

		public override bool Stop()
		{
			// A Stop while not running returns false and leaves the volumes alone.
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				for (int i = 0; i < originalTargets.Count; i++)
				{
					AudioSource originalTarget = originalTargets[i];

					// Destroyed sources compare equal to null in Unity and are skipped.
					if (originalTarget != null)
					{
						originalTarget.volume = originalValues[i];
					}
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("volume"));
			results.AddRange(ValidateField("duration"));
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No targets are specified, nothing will happen."));
			}
			// Only the stored value is range-checked here.
			if (volume.value < 0f || volume.value > 1f)
			{
				results.Add(ValidationResult.Warning(this, "volume", "Volume value must be between 0.0f and 1.0f"));
			}

			return results;
		}
	}
}
