/*
 * Sends a Unity Analytics FirstInteraction event tagged with an action id, and can skip repeats by
 * remembering the id in PlayerPrefs. Extra event parameters come from GetEventData in the base
 * class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Send a FirstInteraction event through analytics.", "actionID: Unique identifier for the action.", "onlyRunOnce: If set, this event with the given actionID will only be run once per device.")]
    public class AnalyticsFirstInteractionAction : BaseAnalyticsAction
    {
        /// <summary>Unique identifier for the action.</summary>
        [Tooltip("Unique identifier for the action.")]
        public StringValue actionID;
        /// <summary>If set, this event with the given actionID will only be run once per device.</summary>
        [Tooltip("If set, this event with the given actionID will only be run once per device.")]
        public BoolValue onlyRunOnce;

        protected override void DoAction(CATContext context)
        {
            if (onlyRunOnce.GetValue(context))
            {
                // PlayerPrefs.GetInt returns 0 for a missing key, so the first run for an id sees
                // 0. The key is the literal prefix plus the id, e.g. id "Start" gives key
                // "AnalyticsStart".
                int hasValue = PlayerPrefs.GetInt("Analytics" + actionID.GetValue(context));
                if (hasValue > 0)
                {
                    return;
                }
                else
                {
                    // The flag is stored before the event is sent. With onlyRunOnce off, no key is
                    // read or written and every run sends.
                    PlayerPrefs.SetInt("Analytics" + actionID.GetValue(context), 1);
                }
            }
            AnalyticsEvent.FirstInteraction(actionID.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            list.AddRange(ValidateField("actionID"));
            list.AddRange(ValidateField("onlyRunOnce"));
            return list;
        }
    }
}
