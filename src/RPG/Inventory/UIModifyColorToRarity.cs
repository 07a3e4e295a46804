/*
 * Replaces a data-bound colour with one of six configured colours chosen by the item's rarity,
 * ignoring the incoming colour.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.RPG.Inventory
{
    [CATegory("UI/Inventory")]
    public class UIModifyColorToRarity : ModifyDataBindColor
    {
        public InventoryItemValue item;

        public ColorValue commonColor;

        public ColorValue uncommonColor;

        public ColorValue rareColor;

        public ColorValue epicColor;

        public ColorValue legendaryColor;

        public ColorValue mythicColor;

        private EventSubscription sub;

        public override Color ModifyColor(CATContext context, Color currentColor)
        {
            InventoryItem invItem = item.GetValue(context);
            // A missing item gets the common colour, as does any rarity outside the six listed.
            if (invItem == null) return commonColor.GetValue(context);
            switch (invItem.rarity)
            {
                case Rarity.Common: return commonColor.GetValue(context);
                case Rarity.Uncommon: return uncommonColor.GetValue(context);
                case Rarity.Rare: return rareColor.GetValue(context);
                case Rarity.Epic: return epicColor.GetValue(context);
                case Rarity.Legendary: return legendaryColor.GetValue(context);
                case Rarity.Mythic: return mythicColor.GetValue(context);
                default: return commonColor.GetValue(context);
            }
        }

        public override Color ModifyColor(CATContext context, Color currentColor, System.Action<CATEvent> callback)
        {
            // Subscribes at most once, and only when a callback is given and the item value is a
            // reference, so later item changes re-run the caller's colour update.
            if (callback != null && sub == null && item.IsReference) sub = item.Subscribe(context, callback);
            return ModifyColor(context, currentColor);
        }

        void OnDestroy()
        {
            // Drops the item subscription when this component is destroyed.
            if (sub != null) sub.Unsubscribe();
        }

    }
}
