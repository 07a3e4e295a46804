using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.VirtualCurrencies
{
	/// <summary>
	/// What an object costs in one virtual currency, paid and checked through the
	/// IVirtualCurrencyService.
	/// </summary>
	[CATegory("VirtualCurrency")]
	public class Price : CATComponent
	{
		[Tooltip("The name of the currency the price is in.")]
		public StringValue currencyName;
		[Tooltip("The amount of the currency.")]
		public IntegerValue amount;

		/// <summary>
		/// True when the currency held covers the price.
		/// </summary>
		public bool HasEnough(CATContext context)
		{
			IVirtualCurrencyService currency = GetService();
			return currency != null && currency.GetAmount(currencyName.GetValue(context)) >= amount.GetValue(context);
		}

		/// <summary>
		/// Pays the price; false when the currency held is short.
		/// </summary>
		public bool Spend(CATContext context)
		{
			IVirtualCurrencyService currency = GetService();
			return currency != null && currency.SpendAmount(currencyName.GetValue(context), amount.GetValue(context));
		}

		/// <summary>
		/// Grants the price less a discount (0: the full price, 1: nothing), rounded to a whole amount.
		/// </summary>
		public bool Grant(CATContext context, float discount)
		{
			IVirtualCurrencyService currency = GetService();
			return currency != null && currency.GrantAmount(currencyName.GetValue(context), Mathf.RoundToInt(amount.GetValue(context) * (1f - discount)));
		}

		private IVirtualCurrencyService GetService()
		{
			Conductor conductor = Conductor.GetConductor();
			IVirtualCurrencyService currency = conductor == null ? null : conductor.GetLocalServiceByInterface<IVirtualCurrencyService>();
			if (currency == null)
				Debug.LogWarning("Using Virtual Currency requires a Virtual Currency Service!", gameObject);
			return currency;
		}
	}
}
