/*
 * Progression service contract. GetTable takes a bundled reference and returns a Deferred, and
 * GetLoadedTable returns a StatLevelTable by name.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.AssetBundles;

namespace EldeVia.RPG.Progression
{
    public interface IProgressionService : IService, ICATEventManager
    {
        Deferred GetTable(BundledItemReference table);
        StatLevelTable GetLoadedTable(string tableName);
    }
}
