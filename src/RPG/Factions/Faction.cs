using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    /// <summary>
    /// Designer asset holding a faction's default dispositions toward other factions and its event
    /// modifiers.
    /// </summary>
    [CreateAssetMenu(fileName = "Faction", menuName = "CAT/RPG/Faction", order = 1)]
    public class Faction: ScriptableObject
    {
        // The name of the faction.
        public LocalizedValue factionName;
        // The description of the faction.
        public LocalizedValue description;
        // The amount added to the disposition on attack.
        public IntegerValue onAttackModifier;
        // The amount added to the disposition on kill.
        public IntegerValue onKillModifier;
        // The amount added to the disposition on heal.
        public IntegerValue onHealModifier;

        // The list of disposition modifiers to other factions.
        public List<FactionDisposition> factionDispositions;

        /// <summary>
        /// First entry with a matching name wins; an unknown name gives a neutral 0.
        /// </summary>
        public int GetDisposition(string otherFactionName)
        {
            for (int i = 0; i < this.factionDispositions.Count; i++)
            {
                if (this.factionDispositions[i].name == otherFactionName)
                {
                    return this.factionDispositions[i].disposition;
                }
            }

            return 0;
        }
    }
}
