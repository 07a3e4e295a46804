/*
 * Sends a Unity Analytics ScreenVisit event. The screen name comes from the ScreenName enum, or
 * from a context-resolved custom string when the enum is None.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Send an ScreenVisit event through Unity Analytics.", "screenName: The screen name to use. Set to None to use custom", "customScreenName: The custom screen name to use if screenName is set to None")]
    public class AnalyticsScreenVisitAction : BaseAnalyticsAction
    {
        /// <summary>The screen name to use. Set to None to use custom</summary>
        [Tooltip("The screen name to use. Set to None to use custom")]
        public ScreenName screenName;
        /// <summary>The custom screen name to use if screenName is set to None</summary>
        [Tooltip("The custom screen name to use if screenName is set to None")]
        public StringValue customScreenName;
        
        protected override void DoAction(CATContext context)
        {
            // For any enum value other than None, the event uses the member's name from ToString
            // and never reads customScreenName.
            AnalyticsEvent.ScreenVisit(screenName == ScreenName.None ? customScreenName.GetValue(context) : screenName.ToString(), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            // Only customScreenName is checked, since screenName is a plain enum field.
            list.AddRange(ValidateField("customScreenName"));
            return list;
        }
    }
}
