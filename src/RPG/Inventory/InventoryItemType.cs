/*
 * Bit flags, each type a distinct power of two (1, 2, 4, 8), so they combine with OR; All is the
 * OR of all four, value 15.
 */
using System;

namespace EldeVia.RPG.Inventory
{
    [Flags]
    public enum InventoryItemType { Item = (1 << 0), Weapon = (1 << 1), Wearable = (1 << 2), Stackable = (1 << 3), All = (Item | Weapon | Wearable | Stackable) }
}
