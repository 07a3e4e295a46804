using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// Adds value to the end of valueList. A missing list is created and stored first.
	/// </summary>
	/// <typeparam name="T">The type of the list items.</typeparam>
	/// <typeparam name="TValue">The value class of one item.</typeparam>
	/// <typeparam name="TListValue">The value class of the list.</typeparam>
	public class AddToList<T, TValue, TListValue> : CATInstantAction where TValue : CATValue<T> where TListValue : CATListValue<T>
	{
		[Tooltip("The value to add to the list.")]
		public TValue value;
		[Tooltip("The list to add to.")]
		public TListValue valueList;

		protected override void DoAction(CATContext context)
		{
			List<T> list = valueList.GetValue(context);
			if(list == null)
			{
				list = new List<T>();
				valueList.SetValue(context, list);
			}
			list.Add(value.GetValue(context));
			// The list changed in place, so its listeners are told explicitly.
			valueList.MarkChanged(context);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("value"));
			results.AddRange(ValidateField("valueList"));
			return results;
		}
	}

	/// <summary>
	/// Removes the first item of valueList that equals value.
	/// </summary>
	/// <typeparam name="T">The type of the list items.</typeparam>
	/// <typeparam name="TValue">The value class of one item.</typeparam>
	/// <typeparam name="TListValue">The value class of the list.</typeparam>
	public class RemoveFromList<T, TValue, TListValue> : CATInstantAction where TValue : CATValue<T> where TListValue : CATListValue<T>
	{
		[Tooltip("The value to remove from the list.")]
		public TValue value;
		[Tooltip("The list to remove from.")]
		public TListValue valueList;

		protected override void DoAction(CATContext context)
		{
			List<T> list = valueList.GetValue(context);
			if(list == null)
			{
				return;
			}
			if(list.Remove(value.GetValue(context)))
			{
				valueList.MarkChanged(context);
			}
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("value"));
			results.AddRange(ValidateField("valueList"));
			return results;
		}
	}

	/// <summary>
	/// Stores the item of valueList at index into value. An index outside the list is logged and
	/// stores nothing.
	/// </summary>
	/// <typeparam name="T">The type of the list items.</typeparam>
	/// <typeparam name="TValue">The value class of one item.</typeparam>
	/// <typeparam name="TListValue">The value class of the list.</typeparam>
	public class GetAtIndex<T, TValue, TListValue> : CATInstantAction where TValue : CATValue<T> where TListValue : CATListValue<T>
	{
		[Tooltip("The list to get the item from.")]
		public TListValue valueList;
		[Tooltip("The index of the item, counted from 0.")]
		public IntegerValue index;
		[Tooltip("The value to store the item in.")]
		public TValue value;

		protected override void DoAction(CATContext context)
		{
			List<T> list = valueList.GetValue(context);
			int i = index.GetValue(context);
			if(list == null || i < 0 || i >= list.Count)
			{
				Debug.LogWarning("Index " + i + " is outside the list.", gameObject);
				return;
			}
			value.SetValue(context, list[i]);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("valueList"));
			results.AddRange(ValidateField("index"));
			results.AddRange(ValidateField("value"));
			if(value != null && !value.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "value", "Value must be a reference, nothing will happen."));
			}
			return results;
		}
	}
}
