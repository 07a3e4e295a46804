/*
 * Component form of a CAT generic value holding an Account, shown under Generic/Player.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Player {
	[CATegory("Generic/Player")]
	public class AccountValueComponent : CATGenericValueComponent<Account> {
	}

} // namespace
