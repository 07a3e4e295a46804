/*
 * Picks a random string from a list and writes it into a string target, optionally putting the
 * earlier string back when the action stops. Run rejects a null or empty list and a null target
 * string, logging an error and stopping in either case. A successful pick saves the original
 * string and, with revertOnStop, the context that Stop needs.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Serialization;

namespace EldeVia.CAT
{
    [CATegory("Action/Random")]
    [CATDescription(
        "Picks a random string from a list and sets it to the targeted value.",
        "target: The value to set the random string to.",
        "gameObjects: The List of GameObjects to randomly pick from.",
        "revertOnStop: Saves the target value and resets it to the target if the Action stops."
    )]
    public class SetRandomStringAction : CATAction
    {
        [FormerlySerializedAs("target")]
        [Tooltip("The value to set the random GameObject to.")]
        public StringValue targetValue = new StringValue(CATargetType.Owner);
        [Tooltip("The List of GameObjects to randomly pick from.")]
        public StringListValue strings;
        [Tooltip("Saves the target value and resets it to the target if the Action stops.")]
        public bool revertOnStop = false;

        private CATContext originalContext;
        private string originalValue;

        public override bool IsContinuous => revertOnStop;
        public override bool IsInstant => !revertOnStop;

        public override Deferred Run(CATContext context)
        {
            // Run while already running passes to the base, so the current pick and the saved
            // original are kept.
            if (IsRunning)
                return base.Run(context);

            Deferred deferredFromBase = base.Run(context);

            List<string> stringList = strings.GetValue(context);
            // Read before any checks, because a null current string is itself one of the failure
            // cases below.
            string targetString = targetValue.GetValue(context);

            if (stringList == null || stringList.Count == 0)
            {
                Debug.LogError("Cannot pull a random string from a null or empty List.", this);
                // This stops whether or not revertOnStop is set, so a failed run does not stay
                // running.
                Stop();
                return deferredFromBase;
            }
            if (targetString == null)
            {
                Debug.LogError("Cannot set a random string to a null target", this);
                Stop();
                return deferredFromBase;
            }

            originalValue = targetString;

            // With 3 strings the index is 0, 1 or 2, because the integer Range excludes its
            // maximum.
            string randomString = stringList[Random.Range(0, stringList.Count)];
            targetValue.SetValue(context, randomString);

            if (!revertOnStop)
                Stop();
            else
                originalContext = context;

            return deferredFromBase;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            // Both early exits stop before originalContext is set, so this null check keeps Stop
            // from restoring anything after a failed run.
            if (revertOnStop && originalContext != null)
            {
                targetValue.SetValue(originalContext, originalValue);
                originalContext = null;
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> errorsFromBase = base.Validate();

            errorsFromBase.AddRange(ValidateField("targetValue"));
            errorsFromBase.AddRange(ValidateField(nameof(strings)));

            if (!targetValue.IsReference)
            {
                errorsFromBase.Add(ValidationResult.Error(this, "targetValue",
                    "Target must be a reference or nothing will happen."
                ));
            }

            // An empty literal list is an error; a referenced list is checked by Run instead.
            if (!strings.IsReference)
            {
                if (strings.value == null || strings.value.Count == 0)
                    errorsFromBase.Add(ValidationResult.Error(this, "strings", "Strings List cannot be null or empty."));
            }

            return errorsFromBase;
        }
    }
}
