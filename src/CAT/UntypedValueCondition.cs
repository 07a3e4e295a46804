/*
 * A condition that compares two untyped values by equality, by membership in a list, or by testing
 * the target for null. Every branch returns its result at once through Deferred.Succeed, and
 * newTargets is never added to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Values")]
	[CATDescription("True if the target value fulfils the comparison type of the comparison value.",
		"target: The target untyped value to compare.",
		"comparison: The type of comparison to make.",
		"compareTo: The value the target should be compared against.")]
	public class UntypedValueCondition : CATCondition
	{
		[Tooltip("The type of comparison to make.")]
		public ObjectComparisonType comparison ;

		[Tooltip("The value the target should be compared against.")]
		public Values.UntypedValue compareTo ;

		[Tooltip("The target untyped value to compare.")]
		public Values.UntypedValue target = new Values.UntypedValue (CATargetType.Owner);

		/// <summary>
		/// Equality here is value equality via object.Equals, so boxed numbers or separate strings with
		/// equal contents compare equal.
		/// </summary>
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			object lValue = target.GetValue(context);
			object rValue = compareTo.GetValue(context);

			switch (comparison)
			{
				case ObjectComparisonType.Equal:
					// object.Equals treats two nulls as equal, so an unset target and an unset
					// compareTo pass Equal.
					if (object.Equals(rValue, lValue))
					{
						return Deferred.Succeed(true);
					}
					else
					{
						return Deferred.Succeed(false);
					}
				case ObjectComparisonType.In:
					bool foundIn = false;
					// Membership needs compareTo to hold an IList, such as an array or a List.
					// Anything else, including null, makes In fail.
					if (rValue is IList)
					{
						IList iValue = rValue as IList;
						for (int i = 0; i < iValue.Count; ++i)
						{
							// Items are matched by value, same as Equal, so a boxed value is
							// found if an item with equal contents is present.
							if (object.Equals(lValue, iValue[i]))
							{
								foundIn = true;
								break;
							}
						}
						if (foundIn)
						{
							return Deferred.Succeed(true);
						}
						else
						{
							return Deferred.Succeed(false);
						}
					}
					else
					{
						return Deferred.Succeed(false);
					}
				// IsNull looks only at the target; compareTo is read above but plays no part here.
				case ObjectComparisonType.IsNull:
					if (lValue == null)
					{
						return Deferred.Succeed(true);
					}
					else
					{
						return Deferred.Succeed(false);
					}
				case ObjectComparisonType.NotEqual:
					if (!object.Equals(rValue, lValue))
					{
						return Deferred.Succeed(true);
					}
					else
					{
						return Deferred.Succeed(false);
					}
				case ObjectComparisonType.NotIn:
					bool foundNotIn = false;
					// NotIn also fails when compareTo is not a list. For example, a target of 3
					// against a plain int 5 gives false for both In and NotIn.
					if (rValue is IList)
					{
						IList iValue = rValue as IList;
						for (int i = 0; i < iValue.Count; ++i)
						{
							if (object.Equals(lValue, iValue[i]))
							{
								foundNotIn = true;
								break;
							}
						}
						if (!foundNotIn)
						{
							return Deferred.Succeed(true);
						}
						else
						{
							return Deferred.Succeed(false);
						}
					}
					else
					{
						return Deferred.Succeed(false);
					}
				// Any other comparison kind fails.
				default:
					return Deferred.Succeed(false);
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> validation = base.Validate();

			validation.AddRange(ValidateField("target"));
			validation.AddRange(ValidateField("compareTo"));

			return validation;
		}
	}
}
