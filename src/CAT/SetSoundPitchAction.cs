/*
 * Sets the pitch of every AudioSource found on the resolved targets, either at once or as a
 * per-frame blend over a duration shaped by a curve. DoAction first records each source and its
 * starting pitch in two parallel lists, and Stop reads those lists to put the starting pitch back
 * when revertOnStop is set. With revertOnStop the coroutine keeps yielding after the final pitch
 * is written, so the action stays running until Stop is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Action/Sound")]
	[CATDescription("Sets the pitch of an AudioSource component.",
		"target: The object where the AudioSource component can be found.",
		"pitch: The new value for the pitch.",
		"revertOnStop: If true, the original pitch value will be restored when the action is stopped.")]
	public class SetSoundPitchAction : CATYieldAction
	{
		[Tooltip("The object where the AudioSource component can be found.")]
		public CATarget target;
		[Tooltip("The new value for the pitch.")]
		public FloatValue pitch;
		[Tooltip("The new duration to set. 0 sets the sound instantly while any value greater lerps it to the target volume over duration.")]
		public FloatValue duration;
		[Tooltip("A curve that will evaluate the target original volume to volume over duration. Not used if duration is set to 0.")]
		public AnimationCurve durationCurve = AnimationCurve.Linear(0, 0, 1, 1);
		[Tooltip("If true, the original pitch value will be restored when the action is stopped.")]
		public bool revertOnStop;

		/// <summary>
		/// Parallel to originalTargets: entry i is the pitch that source i had when the action
		/// started.
		/// </summary>
		private List<float> originalValues;
		private List<AudioSource> originalTargets;

		/// <summary>
		/// Reported as continuous only when revertOnStop is set, matching the wait loops that hold
		/// the action until Stop.
		/// </summary>
		public override bool IsContinuous => revertOnStop;

		protected override IEnumerator DoAction(CATContext context)
		{
			originalValues = new List<float>();
			originalTargets = new List<AudioSource>();

			// The original pitch is captured, so a fade starts from the saved value.
			target.WithTargets(context, (obj) => {
				AudioSource source = obj.GetComponent<AudioSource>();
				if (source != null)
				{
					originalValues.Add(source.pitch);
					originalTargets.Add(source);
				}
			});

			// No object carried an AudioSource, so there is nothing to set or revert.
			if (originalTargets.Count == 0)
			{
				yield break;
			}

			if(duration.GetValue(context) <= 0)
			{
				for (int i = 0; i < originalTargets.Count; i++)
				{
					originalTargets[i].pitch = pitch.GetValue(context);
				}
				// With revertOnStop the pitch is held until the action is stopped.
				while (revertOnStop && IsRunning)
				{
					yield return null;
				}
				yield break;
			}

			float currentTime = 0;
			bool keepGoing = true;
			// Each pass waits one frame first, so the first blend step uses one frame's deltaTime
			// rather than zero.
			while (keepGoing && IsRunning)
			{
				yield return null;

				// A Stop during the yielded frame has already restored the pitch, and breaking
				// here keeps it from being overwritten.
				if (!IsRunning)
				{
					break;
				}

				currentTime += Time.deltaTime;

				for (int i = 0; i < originalTargets.Count; i++)
				{
					// Example with the linear default curve: duration 2 and currentTime 0.5 give
					// blend 0.25, so a source going from pitch 1 to 2 gets 1.25.
					float blend = durationCurve.Evaluate(Mathf.Clamp01(currentTime / duration.GetValue(context)));
					originalTargets[i].pitch = Mathf.Lerp(originalValues[i], pitch.GetValue(context), blend);
				}

				if (currentTime >= duration.GetValue(context))
				{
					keepGoing = false;
				}
			}

			// A stop that reverted keeps the reverted pitch.
			if (revertOnStop && !IsRunning)
			{
				yield break;
			}
			// Writes the exact target pitch, since the last blend may fall short when the curve
			// does not end at 1.
			for (int i = 0; i < originalTargets.Count; i++)
			{
				originalTargets[i].pitch = pitch.GetValue(context);
			}
			while (revertOnStop && IsRunning)
			{
				yield return null;
			}
		}

		public override bool Stop()
		{
			// Returns false without touching any source when the action is not running.
			if (!IsRunning)
			{
				return false;
			}

			if (revertOnStop)
			{
				for (int i = 0; i < originalTargets.Count; i++)
				{
					AudioSource originalTarget = originalTargets[i];

					// A destroyed AudioSource compares equal to null in Unity, so it is skipped
					// instead of written.
					if (originalTarget != null)
					{
						originalTarget.pitch = originalValues[i];
					}
				}
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target", target));
			results.AddRange(ValidateField("pitch", pitch));
			results.AddRange(ValidateField("duration", duration));
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, so nothing will happen."));
			}
			// Only the stored value is checked; Unity's AudioSource accepts pitch from -3 to 3.
			if (pitch.value < -3f || pitch.value > 3f)
			{
				results.Add(ValidationResult.Warning(this, "pitch", "Pitch value must be between -3 and 3."));
			}
            
			return results;
		}
	}
}
