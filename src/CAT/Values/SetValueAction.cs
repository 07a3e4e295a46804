using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// Sets value to what newValue holds when it runs. Each subclass only fixes the value type.
	/// </summary>
	/// <typeparam name="TValue">The value class.</typeparam>
	/// <typeparam name="T">The type the value holds.</typeparam>
	public class SetValueAction<TValue, T> : CATInstantAction where TValue : CATValue<T>
	{
		[Tooltip("The value to set.")]
		public TValue value;
		[Tooltip("The value to set to.")]
		public TValue newValue;

		protected override void DoAction(CATContext context)
		{
			value.SetValue(context, newValue.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("value"));
			results.AddRange(ValidateField("newValue"));
			if(value != null && !value.IsReference)
			{
				results.Add(ValidationResult.Warning(this, "value", "Value must be a reference, nothing will happen."));
			}
			return results;
		}
	}
}
