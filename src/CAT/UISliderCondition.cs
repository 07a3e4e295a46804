/*
 * Compares a slider value read from the targets against compareValue using the chosen comparison,
 * and returns true unless the comparison rules it out. When no target has a Slider, the Deferred
 * fails with an exception instead of resolving false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{

	[CATegory("Condition/UI")]
	[CATDescription("UI Condition for slider values.", new string[] { "target: The object where the Slider component can be found.", "comparison: How to compare the Slider's position to the compare value.", "compareValue: Float value to compare against.", "rangeValue: Float value only for use with InRange type comparison." })]
	public class UISliderCondition : CATCondition
	{

		[Tooltip("The object where the Slider component can be found.")]
		public CATarget target;
		[Tooltip("How to compare the Slider's position to the compare value.")]
		public ComparisonType comparison;
		[Tooltip("Float value to compare against.")]
		public Values.FloatValue compareValue;
		[Tooltip("Float value only for use with InRange type comparison.")]
		public Values.FloatValue rangeValue;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			// NaN marks that no slider was found; each slider found overwrites it, so with several
			// targets the last one wins.
			float sliderValue = float.NaN;

			target.WithTargets(context, obj =>
			{

				var slider = obj.GetComponent<Slider>();
				if(slider != null)
				{
					sliderValue = slider.value;
				}

			});

			if(float.IsNaN(sliderValue))
			{
				return Deferred.Fail(new Exception("No slider in targets"));
			}

			var compare = compareValue.GetValue(context);
			// Read for every comparison, though only InRange uses it.
			var range = rangeValue.GetValue(context);

			switch(comparison)
			{

				case ComparisonType.Equal:
					if(sliderValue != compare)
					{
						return Deferred.Succeed(false);
					}
					break;

				case ComparisonType.GreaterThan:
					if(sliderValue <= compare)
					{
						return Deferred.Succeed(false);
					}
					break;

				case ComparisonType.GreaterThanOrEqualTo:
					if(sliderValue < compare)
					{
						return Deferred.Succeed(false);
					}
					break;

				// Passes only when the distance is strictly less than range; e.g. slider 0.5 and
				// compare 0.4 give about 0.1, which passes with range 0.2 and fails with range
				// 0.05.
				case ComparisonType.InRange:
					if(Math.Abs(sliderValue - compare) >= range)
					{
						return Deferred.Succeed(false);
					}
					break;

				case ComparisonType.LessThan:
					if(sliderValue >= compare)
					{
						return Deferred.Succeed(false);
					}
					break;

				case ComparisonType.LessThanOrEqualTo:
					if(sliderValue > compare)
					{
						return Deferred.Succeed(false);
					}
					break;

				case ComparisonType.NotEqual:
					if(sliderValue == compare)
					{
						return Deferred.Succeed(false);
					}
					break;

			}

			// Each case returns false on a mismatch and otherwise falls through to true; a
			// comparison type with no case also lands here as true.
			return Deferred.Succeed(true);

		}

		public override List<ValidationResult> Validate()
		{

			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField(nameof(target), target));
			results.AddRange(ValidateField(nameof(compareValue), compareValue));
			results.AddRange(ValidateField(nameof(rangeValue), rangeValue));

			if(target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, nameof(target), "Target is set to None, which will cause this condition to have no effect."));
			}

			return results;

		}

	}

}
