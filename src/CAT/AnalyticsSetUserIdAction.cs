/*
 * Passes a string, resolved against the running context, to Analytics.SetUserId each time the
 * action runs; validation checks only that field.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Analytics"), CATDescription("Sets the user id or user name for Unity Analytics.", "userId: The user id.")]
    public class AnalyticsSetUserIdAction : CATInstantAction
    {
        /// <summary>The user id.</summary>
        [Tooltip("The user id.")]
        public StringValue userId;
        
        protected override void DoAction(CATContext context)
        {
            // Each run replaces the id set by any earlier run.
            Analytics.SetUserId(userId.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            list.AddRange(ValidateField("userId"));
            return list;
        }
    }
}
