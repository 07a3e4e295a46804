using System;

namespace EldeVia.CAT.VirtualCurrencies
{
	/// <summary>
	/// One of the game's own currencies: its name and the whole amount held.
	/// </summary>
	[Serializable]
	public class VirtualCurrency
	{
		public string name;
		public int amount;
	}
}
