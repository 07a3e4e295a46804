/*
 * Equipment slots, with TwoHanded kept separate from the single right-hand and left-hand slots.
 */
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    public enum EquipSlotType
    {
        RightHand, LeftHand, TwoHanded, Adornment, Bag
    }
}
