/*
 * Wraps one InventoryItem, or a list of them, as serializable CAT values; each type has an empty
 * constructor and one that passes its value to the base.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using Collections = System.Collections.Generic;

namespace EldeVia.RPG.Inventory 
{
    [System.Serializable]
    public class InventoryItemValue : CATValue<InventoryItem>{
        public InventoryItemValue() {}
        public InventoryItemValue(InventoryItem val) : base(val) {}
    }
    [System.Serializable]
    public class InventoryItemListValue : CATListValue<InventoryItem>{
        public InventoryItemListValue() {}
        public InventoryItemListValue(Collections.List<InventoryItem> val) : base(val) {}
    }   
} // namespace EldeVia.RPG.Inventory
