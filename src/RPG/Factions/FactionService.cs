/*
 * Holds the list of Faction assets, finds them by asset name, and computes how one manager regards
 * another.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.RPG.Combat;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    [CATegory("Services")]
    public class FactionService : ServiceBehaviour, IFactionService
    {
        public List<Faction> factions;

        public void Initialize(Conductor cond)
        {
            
        }

        public Deferred Stop()
        {
            return null;
        }

        /// <summary>
        /// Compares each asset's Unity object name, not its localized factionName; the first match
        /// wins and null means none.
        /// </summary>
        public Faction GetFaction(string factionName)
        {
            for (int i = 0; i < this.factions.Count; i++)
            {
                if (this.factions[i].name == factionName)
                {
                    return this.factions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Without a faction on mgr2, mgr1's view of each of mgr2's entries is weighted by the
        /// entry over mgr2's largest absolute entry and averaged, zero entries included. Example:
        /// entries X=60, Y=30 with views 10 and -20 give (10 + -10) / 2 = 0.
        /// </summary>
        public int GetDisposition(FactionManager mgr1, FactionManager mgr2)
        {
            if (mgr2.faction != null)
            {
                return mgr1.GetDisposition(mgr2.faction.name);
            }

            float sum = 0;
            float count = 0;
            int maxPoints = mgr2.GetMaxPoints();
            for (int i = 0; i < mgr2.factionDispositions.Count; i++)
            {
                sum += (mgr1.GetDisposition(mgr2.factionDispositions[i].name) * mgr2.factionDispositions[i].disposition) / System.Convert.ToSingle(maxPoints);
                count++;
            }

            if (count == 0)
            {
                return 0;
            }

            return System.Convert.ToInt32(System.Math.Round(sum / count));
        }
    }
}
