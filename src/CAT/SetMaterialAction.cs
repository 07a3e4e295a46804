/*
 * Assigns a material to the Renderer of each target, recording the renderer and its previous
 * material at the same index in two lists. Without revertOnStop, the action stops right after
 * assigning, which is why it reports as instant. With revertOnStop, it keeps running until Stop
 * puts the previous materials back.
 */
using EldeVia.CAT.Values;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace EldeVia.CAT
{
	[CATegory("Action/Rendering")]
	[CATDescription("Sets a Material to the target(s).",
		"target: The object(s) to set the Material to.",
		"material: The Material to set.",
		"revertOnStop: When this Action stops, should the previous Material be reset to the target(s).")]
	public class SetMaterialAction : CATAction
	{
		[Tooltip("Sets a Material to the target(s).")]
		public CATarget target;
		[Tooltip("The Material to set.")]
		public MaterialValue material;
		[Tooltip("When this Action stops, should the previous Material be reset to the target(s).")]
		public bool revertOnStop;

		/// <summary>
		/// Parallel to originalTargets: index i holds the material that renderer i had before the
		/// run.
		/// </summary>
		List<Material> originalValues;
		List<Renderer> originalTargets;


		/// <summary>If this action is continuous.</summary>
		public override bool IsContinuous => revertOnStop;
		/// <summary>If this action is instant.</summary>
		public override bool IsInstant => !revertOnStop;

		public override Deferred Run(CATContext context)
		{
			// A repeat run while running goes to base without reassigning. This keeps the recorded
			// originals from being replaced by the new material.
			if (IsRunning)
				return base.Run(context);

			var def = base.Run(context);


			originalValues = new List<Material>();
			originalTargets = new List<Renderer>();
			target.WithTargets(context, (obj) =>
			{
				var rend = obj.GetComponent<Renderer>();
				if (rend == null || material == null)
					return;
				originalTargets.Add(rend);
				originalValues.Add(rend.material);
				rend.material = material.GetValue(context);
			});

			// Without revert, there is nothing to hold, so the action ends during the same Run
			// call.
			if (!revertOnStop)
				Stop();
			return def;
		}

		public override bool Stop()
		{
			if (!IsRunning) return false;

			if (revertOnStop)
			{
				for (int i = 0; i < originalTargets.Count; i++)
					originalTargets[i].material = originalValues[i];
			}

			return base.Stop();
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			if (this.target.type == CATargetType.None)
				results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			if (!material.IsReference && material.value == null)
			{
				results.Add(ValidationResult.Warning(this, "material", "No material is specified, nothing will happen."));
			}
			return results;
		}
	}
}
