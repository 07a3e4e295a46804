/*
 * Sets the global AudioListener volume. When duration is 0 or less it sets it instantly; otherwise
 * it eases from the volume at start to the target over the duration, shaped by durationCurve. With
 * revertOnStop, the action stays running after reaching the volume, and Stop restores the volume
 * saved at start.
 */
using UnityEngine;
using EldeVia.CAT.Values;
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	[CATegory("Action/Sound")]
	[CATDescription("Sets the volume for the entire game.",
		"volume: The new volume to set.",
		"revertOnStop: When this Action stops, should the previous volume be reset?")]
	public class SetGameVolumeAction : CATYieldAction
	{
		[Tooltip("The new volume to set. Takes a value from 0.0 to 1.0")]
		public FloatValue volume;
		[Tooltip("The new duration to set. 0 sets the sound instantly while any value greater lerps it to the target volume over duration.")]
		public FloatValue duration;
		[Tooltip("When this Action stops, should the previous volume be reset?")]
		public bool revertOnStop;
		[Tooltip("A curve that will evaluate the target original volume to volume over duration. Not used if duration is set to 0.")]
		public AnimationCurve durationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		/// <summary>
		/// Captured at the start of each run. It is both the start point of the fade and the value
		/// restored on Stop.
		/// </summary>
		float originalVolume;

		/// <summary>If this action is continuous.</summary>
		public override bool IsContinuous => revertOnStop;

		protected override IEnumerator DoAction(CATContext context)
		{
			originalVolume = AudioListener.volume;
			if (duration.GetValue(context) <= 0f)
			{
				AudioListener.volume = volume.GetValue(context);
				// With revertOnStop the volume is held until the action is stopped.
				while (revertOnStop && IsRunning)
					yield return null;
				yield break;
			}

			var currentTime = 0f;
			var keepGoing = true;
			while (keepGoing && IsRunning)
			{
				yield return null;
				// Stop may have run during the yielded frame, possibly restoring the volume;
				// breaking here keeps the fade from overwriting it.
				if (IsRunning == false)
					break;
				currentTime = currentTime + Time.deltaTime;
				// Example: duration 2 s and 1 s elapsed give 0.5 on a linear curve, so a fade from
				// 1.0 to 0.2 sets 0.6. Clamp01 keeps the last frame's overshoot at 1.
				float currentProgress = durationCurve.Evaluate(Mathf.Clamp01(currentTime / duration.GetValue(context)));
				AudioListener.volume = Mathf.Lerp(originalVolume, this.volume.GetValue(context), currentProgress);
				if (currentTime >= duration.GetValue(context))
					keepGoing = false;
			}
			// Holds the action open so a later Stop can revert the volume.
			while (revertOnStop && IsRunning)
				yield return null;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;
			if (revertOnStop)
			{
				AudioListener.volume = originalVolume;
			}
			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("volume"));
			results.AddRange(ValidateField("duration"));
			// Only the literal value is range-checked; a referenced volume is not.
			if (volume.value < 0f || volume.value > 1f)
				results.Add(ValidationResult.Warning(this, "volume", "Volume value must be between 0.0f and 1.0f"));
			return results;
		}
	}
}
