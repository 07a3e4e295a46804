/*
 * Writes a debug entry to the Unity console as an instant action. The message text and the
 * referenced value's generic value are joined into one line, which is logged at the severity
 * chosen by type. The first GameObject of pingTarget is passed as the log context.
 */
using UnityEngine;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Creates a console log entry for debugging.
    /// </summary>
    [CATegory("Action/Debug")]
    [CATDescription("Creates a console log entry for debugging.",
        "type: The type of Debug Log to use.",
        "logs: The information to print to the console.")]
    public class LogAction : CATInstantAction
    {
        [Tooltip("The type of Debug Log to use.")]
        public DebugTypes type;
        [Tooltip("The message to print to the console.")]
        public StringValue message;
        [Tooltip("The value to print to the console.")]
        public ValueReference value;
        [Tooltip("The GameObject to ping in the hirearchy.")]
        public CATarget pingTarget;

        public override bool IsInstant { get { return true; } }

        protected override void DoAction(CATContext context)
        {
            // Each part that is present is followed by a space. For example, message "Hello" with
            // a value of 5 gives "Hello 5 ", and either part alone gives just that part.
            string log = string.Empty;

            string messageValue = message.GetValue(context);
            ICATValue valueValue = value.GetValue(context);
            // Resolved before the empty check, so the target is looked up even when nothing ends
            // up logged.
            GameObject pingTargetValue = pingTarget.First(context);

            if (!string.IsNullOrEmpty(messageValue))
                log += messageValue + " ";

            if (valueValue != null)
                log += valueValue.GetGenericValue(context).ToString() + " ";

            // When there is neither a message nor a value, no entry is written, whatever type is
            // set to.
            if (string.IsNullOrEmpty(log))
                return;

            // Any type other than Error or Warning falls through to a plain Debug.Log.
            if (type == DebugTypes.Error)
                Debug.LogError(log, pingTargetValue);
            else if (type == DebugTypes.Warning)
                Debug.LogWarning(log, pingTargetValue);
            else
                Debug.Log(log, pingTargetValue);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            // Only the three resolvable fields are validated here; type has no check.
            results.AddRange(ValidateField("message"));
            results.AddRange(ValidateField("value"));
            results.AddRange(ValidateField("pingTarget"));

            return results;
        }
    }
}
