/*
 * Realm service contract: the current realm id and object, and entering a realm by id.
 */
using EldeVia.CAT;

namespace EldeVia.Realms
{
    public interface IRealmService : IService, ICATEventManager
    {
        string GetRealmID();
        Realm GetRealm();
        Deferred EnterRealm(string realmID);
    }
}
