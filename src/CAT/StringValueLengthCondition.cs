/*
 * A condition that compares the length of a string value against an integer. DoCheck works from
 * the difference of length minus compareTo, and returns false as soon as the chosen comparison
 * fails. When it passes, it adds the objects the string value refers to into newTargets and
 * succeeds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Values")]
	[CATDescription("Checks the length of a string against the compasison type condition.",
		"target: The object to check the length of.",
		"comparison: Comparison Type.",
		"compareTo: Number to compare the string length to.",
		"range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
	public class StringValueLengthCondition : CATCondition
	{
		public ComparisonType comparisonType;
		public Values.IntegerValue compareTo;
		public Values.IntegerValue range;
		public Values.StringValue target = new Values.StringValue(CATargetType.Owner);

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			string targetValue = target.GetValue(context);
			int compareValue = compareTo.GetValue(context);
			// For example, "hello" against 3 gives 2, which passes GreaterThan and NotEqual but
			// fails Equal and LessThan.
			int difference = (targetValue.Length - compareValue);

			switch (comparisonType)
			{
				case ComparisonType.Equal:
					if (difference != 0)
					{
						return Deferred.Succeed(false);
					}
					break;
				case ComparisonType.GreaterThan:
					if (difference <= 0)
					{
						return Deferred.Succeed(false);
					}
					break;
				case ComparisonType.GreaterThanOrEqualTo:
					if (difference < 0)
					{
						return Deferred.Succeed(false);
					}
					break;
				case ComparisonType.InRange:
					// InRange is strict: with range 2, a difference of ±2 fails and ±1 passes.
					if (Mathf.Abs(difference) >= range.GetValue(context))
					{
						return Deferred.Succeed(false);
					}
					break;
				case ComparisonType.LessThan:
					if (difference >= 0)
					{
						return Deferred.Succeed(false);
					}
					break;
				case ComparisonType.LessThanOrEqualTo:
					if (difference > 0)
					{
						return Deferred.Succeed(false);
					}
					break;
				case ComparisonType.NotEqual:
					if (difference == 0)
					{
						return Deferred.Succeed(false);
					}
					break;
			}

			// A comparison type with no case above falls through to here and passes. Targets are
			// added only when the string value is tied to a target.
			if (target.referenceTarget.type != CATargetType.None)
			{
				newTargets.AddRange(target.referenceTarget.GetTargets(context));
			}

			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target", target));
			validation.AddRange(ValidateField("compareTo", compareTo));

			// Only a literal value is checked here, since a referenced value is known only at run
			// time.
			if (compareTo != null && !compareTo.IsReference && compareTo.value < 0)
			{
				validation.Add(ValidationResult.Warning(this, "compareTo", "The number to compare to needs to be greater than -1."));
			}
			if (target != null && target.referenceTarget.type == CATargetType.None)
			{
				validation.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));
			}

			return validation;
		}
	}
}
