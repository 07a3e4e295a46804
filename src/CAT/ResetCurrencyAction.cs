/*
 * Asks the local virtual currency service to reset its currency in a single call with no
 * per-currency arguments. When the conductor or service is missing it logs a warning and returns
 * without effect.
 */
using UnityEngine;

namespace EldeVia.CAT 
{
	namespace VirtualCurrencies
	{
		[CATegory("Action/VirtualCurrency")]
		public class ResetCurrencyAction : CATInstantAction
		{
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

				currency.ResetCurrency();
			}
		}
	}
}
