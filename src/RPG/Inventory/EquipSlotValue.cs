/*
 * Wraps an EquipSlot as a CAT value, which is how CanEquip exposes "slot" to conditions.
 */
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    [System.Serializable]
    public class EquipSlotValue : CATValue<EquipSlot>
    {
        public EquipSlotValue() { }
        public EquipSlotValue(EquipSlot val) : base(val) { }
    }
}
