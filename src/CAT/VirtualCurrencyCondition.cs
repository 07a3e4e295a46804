/*
 * Reads the balance of a named currency from the local virtual currency service and compares it
 * with checkAmount using the selected comparison type. A missing conductor or service logs a
 * warning and evaluates to false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT 
{
	namespace VirtualCurrencies
	{
		[CATegory("Condition/VirtualCurrency")]
		public class VirtualCurrencyCondition : CATCondition
		{
			public Values.StringValue currencyName;
			public ComparisonType comparisonType;

			public Values.IntegerValue checkAmount;
			/// <summary>
			/// Passed to ComparisonUtilities.Compare as an extra operand next to checkAmount; its
			/// meaning depends on comparisonType there.
			/// </summary>
			public Values.IntegerValue range;

			protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
			{
				Conductor conductor = Conductor.GetConductor();
				if(conductor == null)
				{
					Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
					return Deferred.Succeed(false);
				}

				IVirtualCurrencyService currency = conductor.GetLocalServiceByInterface<IVirtualCurrencyService>();
				if (currency == null)
				{
					Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
					return Deferred.Succeed(false);
				}

				int currencyAmount = currency.GetAmount(currencyName.GetValue(context));

				return Deferred.Succeed(ComparisonUtilities.Compare(comparisonType, currencyAmount, 
					checkAmount.GetValue(context), range.GetValue(context)));
			}
		}
	}
}
