/*
 * Sends a Unity Analytics IAPTransaction event built from six inspector values, plus the extra
 * parameters collected by GetEventData. Each value is resolved against the running context at the
 * moment the action fires. Validation checks each of those six fields on top of the base class
 * checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Send an IAPTransaction event through Unity Analytics.", "transactionContext: The context context the item was acquired in", "price: The price of the purchase", "itemId: The id of the item purchased", "itemType: The type of the item purchased", "level: The level where the item was acquired", "transactionId: The transaction id which can be used to group multiple purchases together.")]
    public class AnalyticsIAPTransactionAction : BaseAnalyticsAction
    {
        /// <summary>The context context the item was acquired in</summary>
        [Tooltip("The context context the item was acquired in")]
        public StringValue transactionContext;
        /// <summary>The price of the purchase</summary>
        [Tooltip("The price of the purchase")]
        public FloatValue price;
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
            // Arguments are passed by position in the order context, price, item id, item type,
            // level, transaction id, so reordering them changes what the service records. Price is
            // a float resolved anew on every run.
            AnalyticsEvent.IAPTransaction(transactionContext.GetValue(context), price.GetValue(context), itemId.GetValue(context), itemType.GetValue(context), level.GetValue(context), transactionId.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            // Starts from the base results and appends one check per field; the strings passed
            // here are the names of the fields declared above.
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
