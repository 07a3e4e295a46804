using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Spend event action; the currency type is a fixed inspector choice, the other inputs are
    /// context values.
    /// </summary>
    [CATegory("Action/Analytics"), CATDescription("Send an ItemSpent event through Unity Analytics.", "currencyType: The currency type used on the item.", "transactionContext: The context context the item was acquired in", "price: The price of the purchase", "itemId: The id of the item purchased", "itemType: The type of the item purchased", "level: The level where the item was acquired", "transactionId: The transaction id which can be used to group multiple purchases together.")]
    public class AnalyticsItemSpentAction : BaseAnalyticsAction
    {
        /// <summary>The context context the item was acquired in</summary>
        [Tooltip("The context context the item was acquired in")]
        public AcquisitionType currencyType;
        /// <summary>The context context the item was acquired in</summary>
        [Tooltip("The context context the item was acquired in")]
        public StringValue transactionContext;
        /// <summary>The quantity of the item that was spent</summary>
        [Tooltip("The quantity of the item that was spent")]
        public FloatValue amount;
        /// <summary>The id of the item purchased</summary>
        [Tooltip("The id of the item purchased")]
        public StringValue itemId;
        /// <summary>The type of the item purchased</summary>
        [Tooltip("The type of the item purchased")]
        public StringValue itemType;
        /// <summary>The level where the item was acquired</summary>
        [Tooltip("The level where the item was acquired")]
        public StringValue level;
        /// <summary>The transaction id which can be used to group multiple purchases together.</summary>
        [Tooltip("The transaction id which can be used to group multiple purchases together.")]
        public StringValue transactionId;

        protected override void DoAction(CATContext context)
        {
            AnalyticsEvent.ItemSpent((UnityEngine.Analytics.AcquisitionType)currencyType, transactionContext.GetValue(context), amount.GetValue(context), itemId.GetValue(context), itemType.GetValue(context), level.GetValue(context), transactionId.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            // Base results first, then one result set per listed field name.
            var list = base.Validate();
            list.AddRange(ValidateField("transactionContext"));
            list.AddRange(ValidateField("price"));
            list.AddRange(ValidateField("itemId"));
            list.AddRange(ValidateField("itemType"));
            list.AddRange(ValidateField("level"));
            list.AddRange(ValidateField("transactionId"));
            return list;
        }
    }
}
