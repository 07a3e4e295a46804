/*
 * Passes a check at random: each DoCheck draws a float from 0 to 100 and succeeds when the draw
 * falls below the resolved percent, and Validate warns when a literal percent lies outside 0 to
 * 100.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Random"),
	 CATDescription(
		 "Checks the specified percentage against a randomly generated percentage (out of 100%).",
		 "percent: The percentage of the time you want this condition to be met.")]
	public class ChanceCondition : CATCondition
	{
		[Tooltip("The percentage of the time you want this condition to be met.")]
		public FloatValue percent = new FloatValue(50);

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// The comparison is strict, so a percent of 50 passes a draw of 49.9 but fails a draw
			// of 50.0, and a percent of 0 fails every draw, even a draw of exactly 0.
			if (UnityEngine.Random.Range(0.0f, 100.0f) < percent.GetValue(context))
			{
				return Deferred.Succeed(true);
			}
			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("percent"));

			// A referenced percent is known only when DoCheck resolves it, so only a literal value
			// is range-checked here.
			if (!percent.IsReference)
			{
				if (percent.value < 0 || percent.value > 100)
				{
					string final = "This condition will always be met.";
					if (percent.value < 0)
					{
						final = "This condition will never be met.";
					}
					results.Add(
						ValidationResult.Warning(this, "percent",
							"Percent should be between 0 and 100. " + final));
				}
			}

			return results;
		}
	}
}
