using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// Compares the number of items in a list value with compareTo (see ComparisonUtilities). A
	/// missing list counts as empty. On success the objects the list is read from become new
	/// targets.
	/// </summary>
	/// <typeparam name="T">The type of the list items.</typeparam>
	/// <typeparam name="TListValue">The value class of the list.</typeparam>
	public class ListLengthCondition<T, TListValue> : CATCondition where TListValue : CATListValue<T>, new()
	{
		[Tooltip("The list to count.")]
		public TListValue targetValue = new TListValue();
		[Tooltip("The type of comparison to make.")]
		public ComparisonType comparisonType;
		[Tooltip("The number the length is compared with.")]
		public IntegerValue compareTo;
		[Tooltip("If using the Range Comparison Type, how far the length may be from the number.")]
		public IntegerValue range;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			List<T> list = targetValue.GetValue(context);
			int count = list != null ? list.Count : 0;
			if(!ComparisonUtilities.Compare(comparisonType, count, compareTo.GetValue(context), range.GetValue(context)))
			{
				return Deferred.Succeed(false);
			}
			if(targetValue.referenceTarget.type != CATargetType.None)
			{
				newTargets.AddRange(targetValue.referenceTarget.GetTargets(context));
			}
			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("targetValue"));
			results.AddRange(ValidateField("compareTo"));
			results.AddRange(ValidateField("range"));
			return results;
		}
	}
}
