/*
 * Item rarity tiers, ordered Common (0) through Mythic (5).
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.RPG.Inventory
{
    public enum Rarity { Common, Uncommon, Rare, Epic, Legendary, Mythic }
}
