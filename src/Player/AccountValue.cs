/*
 * CAT value holding an Account, with an empty constructor and one that wraps a given account.
 */
using System;
using EldeVia.CAT.Values;

namespace EldeVia.Player {
	[Serializable]
	public class AccountValue : CATValue<Account> {

		public AccountValue() : base() { }
		public AccountValue(Account val) : base(val) { }

	}
} // namespace
