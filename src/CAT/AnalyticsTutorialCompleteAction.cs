/*
 * Sends a Unity Analytics TutorialComplete event that names the tutorial with a context-resolved
 * string and attaches the extra GetEventData parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Send an TutorialComplete event through Unity Analytics.", "tutorialId: The name or id of the tutorial")]
    public class AnalyticsTutorialCompleteAction : BaseAnalyticsAction
    {
        /// <summary>The name or id of the tutorial</summary>
        [Tooltip("The name or id of the tutorial")]
        public StringValue tutorialId;
        
        protected override void DoAction(CATContext context)
        {
            // The tutorial id is read at run time, so a reference value can name a different
            // tutorial on each run.
            AnalyticsEvent.TutorialComplete(tutorialId.GetValue(context), GetEventData(context));
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            list.AddRange(ValidateField("tutorialId"));
            return list;
        }
    }
}
