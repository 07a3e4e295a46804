/*
 * Deducts an amount of a named currency through the local virtual currency service, resolving both
 * name and amount from the context when it runs. Without a conductor or service it logs a warning
 * and spends nothing.
 */
using UnityEngine;

namespace EldeVia.CAT 
{
	namespace VirtualCurrencies
	{
		[CATegory("Action/VirtualCurrency")]
		public class SpendVirtualCurrencyAction : CATInstantAction
		{
			public Values.StringValue currencyName;
			public Values.IntegerValue amount;

			protected override void DoAction(CATContext context)
			{
				Conductor conductor = Conductor.GetConductor();
				if(conductor == null)
				{
					Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
					return;
				}

				IVirtualCurrencyService currency = conductor.GetLocalServiceByInterface<IVirtualCurrencyService>();
				if (currency == null)
				{
					Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
					return;
				}

				currency.SpendAmount(currencyName.GetValue(context), amount.GetValue(context));
			}
		}
	}
}
