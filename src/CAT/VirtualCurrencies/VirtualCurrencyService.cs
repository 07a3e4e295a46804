using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.VirtualCurrencies
{
	/// <summary>
	/// Keeps the game's virtual currencies as whole amounts by name. A currency never granted reads
	/// as 0; amounts never go below 0.
	/// </summary>
	[CATegory("Services")]
	public class VirtualCurrencyService : ServiceBehaviour, IVirtualCurrencyService
	{
		private Dictionary<string, VirtualCurrency> currencies = new Dictionary<string, VirtualCurrency>();

		public void Initialize(Conductor conductor)
		{
		}

		public Deferred Stop()
		{
			return Deferred.Succeed(true);
		}

		/// <summary>
		/// The currency of that name, made with an amount of 0 when it is new.
		/// </summary>
		public VirtualCurrency GetCurrency(string currencyName)
		{
			VirtualCurrency currency;
			if (!currencies.TryGetValue(currencyName, out currency))
			{
				currency = new VirtualCurrency { name = currencyName };
				currencies[currencyName] = currency;
			}
			return currency;
		}

		public int GetAmount(string currencyName)
		{
			return GetCurrency(currencyName).amount;
		}

		/// <summary>
		/// False, and nothing changed, for a negative amount.
		/// </summary>
		public bool SetAmount(string currencyName, int amount)
		{
			if (amount < 0)
				return false;
			GetCurrency(currencyName).amount = amount;
			return true;
		}

		/// <summary>
		/// False, and nothing spent, for a negative amount or one larger than what is held.
		/// </summary>
		public bool SpendAmount(string currencyName, int amount)
		{
			VirtualCurrency currency = GetCurrency(currencyName);
			if (amount < 0 || amount > currency.amount)
				return false;
			currency.amount -= amount;
			return true;
		}

		/// <summary>
		/// False, and nothing granted, for a negative amount.
		/// </summary>
		public bool GrantAmount(string currencyName, int amount)
		{
			if (amount < 0)
				return false;
			GetCurrency(currencyName).amount += amount;
			return true;
		}

		/// <summary>
		/// Sets every currency back to 0.
		/// </summary>
		public void ResetCurrency()
		{
			foreach (VirtualCurrency currency in currencies.Values)
				currency.amount = 0;
		}
	}
}
