/*
 * Turns Unity Analytics performance reporting on or off each time the action runs, using a flag
 * resolved against the running context; validation checks only that flag.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Enable or disable performance reporting through Unity Analytics.", "enable: Whether to enable or disable.")]
    public class AnalyticsEnablePerformanceReportingAction : CATInstantAction
    {
        /// <summary>Whether to enable or disable.</summary>
        [Tooltip("Whether to enable or disable.")]
        public BoolValue enable;
        
        protected override void DoAction(CATContext context)
        {
            // This sets a global Analytics property, so whichever action runs last decides the
            // state.
            PerformanceReporting.enabled = enable.GetValue(context);
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            list.AddRange(ValidateField("enable"));
            return list;
        }
    }
}
