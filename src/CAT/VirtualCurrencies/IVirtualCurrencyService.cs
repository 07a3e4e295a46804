/*
 * Service contract for named virtual currencies. It covers looking up a currency and reading its
 * amount. Setting, spending and granting amounts each return a bool, and ResetCurrency takes no
 * name. CurrencyAttachPoint names the account or character scope.
 */
using EldeVia.CAT;

namespace EldeVia.CAT.VirtualCurrencies
{
    /// <summary>
    /// Account is the zero member, so a default CurrencyAttachPoint reads as Account.
    /// </summary>
    public enum CurrencyAttachPoint { Account, Character }

    public interface IVirtualCurrencyService : IService, ICATEventManager
    {
        VirtualCurrency GetCurrency(string currencyName);
        int GetAmount(string currencyName);
        bool SetAmount(string currencyName, int amount);
        bool SpendAmount(string currencyName, int amount);
        bool GrantAmount(string currencyName, int amount);
        void ResetCurrency();
    }
}
