/*
 * Faction service contract: lookup by name, and an integer disposition between two faction
 * managers.
 */
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Factions
{
    public interface IFactionService : IService, ICATEventManager
    {
        Faction GetFaction(string factionName);
        int GetDisposition(FactionManager mgr1, FactionManager mgr2);
    }
}
