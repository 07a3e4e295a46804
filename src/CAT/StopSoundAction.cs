/*
 * Stops playback on the AudioSource of each resolved target and skips objects that have none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Action/Sound")]
	[CATDescription("Stops the first AudioSource on the target(s)",
		"target: The object(s) to stop sound on.")]
	public class StopSoundAction : CATInstantAction
	{
		[Tooltip("The object(s) to stop sound on.")]
		public CATarget target;

		protected override void DoAction(CATContext context)
		{
			target.WithTargets(context, (GameObject obj) => {
				// GetComponent returns only the first AudioSource, so other sources on the same
				// object keep playing.
				AudioSource source = obj.GetComponent<AudioSource>();

				if (source == null)
				{
					return;
				}

				source.Stop();
			});
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			// Warns when no target type is chosen, since the action would then find no objects.
			if (target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}

			return results;
		}
	}
}
