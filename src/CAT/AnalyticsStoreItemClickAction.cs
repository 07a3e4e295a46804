/*
 * Sends a Unity Analytics StoreItemClick event for a store type, item id and item name, adding the
 * extra parameters gathered by GetEventData.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Send an StoreItemClick event through Unity Analytics.", "storeType: The type of store", "itemId: The id of the item clicked", "itemName: The name of the item clicked.")]
    public class AnalyticsStoreItemClickAction : BaseAnalyticsAction
    {
        /// <summary>The type of store</summary>
        [Tooltip("The type of store")]
        public StoreType storeType;
        /// <summary>The id of the item clicked</summary>
        [Tooltip("The id of the item clicked")]
        public StringValue itemId;
        /// <summary>The name of the item clicked</summary>
        [Tooltip("The name of the item clicked")]
        public StringValue itemName;

        protected override void DoAction(CATContext context)
        {
            // The explicit enum cast maps by underlying numeric value. The StoreType used for this
            // field must therefore keep the same member numbering as Unity's StoreType, or the
            // wrong store is reported.
            AnalyticsEvent.StoreItemClick((UnityEngine.Analytics.StoreType)storeType, itemId.GetValue(context), itemName.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            list.AddRange(ValidateField("itemType"));
            list.AddRange(ValidateField("itemName"));
            return list;
        }
    }
}
