/*
 * Sends a Unity Analytics StoreOpened event for the chosen store type plus the GetEventData
 * parameters. storeType is an enum field, so validation adds nothing to the base checks.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Send an StoreOpened event through Unity Analytics.", "storeType: The type of store")]
    public class AnalyticsStoreOpenedAction : BaseAnalyticsAction
    {
        /// <summary>The type of store</summary>
        [Tooltip("The type of store")]
        public StoreType storeType;

        protected override void DoAction(CATContext context)
        {
            // The cast converts by numeric value, not by member name.
            AnalyticsEvent.StoreOpened((UnityEngine.Analytics.StoreType)storeType, GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            return list;
        }
    }
}
