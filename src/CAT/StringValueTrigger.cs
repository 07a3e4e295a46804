/*
 * Fires a trigger when a string value starts or stops matching another string, either by exact
 * equality or, optionally, by substring. StartListening can check once at start. It then
 * subscribes one handler to the target value and one to compareTo. Each handler resets the fire
 * targets, reruns Check, and fires true on the passing edge or false on the failing edge. Check
 * maps the comparison type onto Compare, which also collects the targets to fire with.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Fires when the specified string is compared with another string.
    /// </summary>
    [CATDescription("Fires when the condition to compare the string is met.", new string[] { "target: Target string.", "comparison: Type of comparison.", "contains: Should the equality test also check for partial contaiment?", "compareTo: String to compare target to." })]
    [CATegory("Trigger/Values")]
    public class StringValueTrigger : CATrigger
    {
        [Tooltip("Target string.")]
        public StringValue target = new StringValue(CATargetType.Owner);

        [Tooltip("Type of comparison.")]
        public ComparisonType comparison;

        [Tooltip("Should the equality test also check for partial contaiment?")]
        public bool contains;

        [Tooltip("String to compare target to")]
        public StringValue compareTo;

        List<EventSubscription> subscriptions;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
                return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);
            subscriptions = new List<EventSubscription>();
            // The start-up fire below passes the context's own targets, unlike the event handlers,
            // which pass newTargets.
            List<GameObject> targets = context.targets;
            newTargets = new List<GameObject>();
            // With checkOnStart set, a condition that already holds fires immediately.
            if (checkOnStart && Check(context))
                Fire(true, targets);
            /* Grab our event subscription from the variable */
            subscriptions.Add(target.Subscribe(context, delegate (CATEvent obj)
            {
                // A fresh list is made for each event because Compare appends to it without
                // clearing.
                newTargets = new List<GameObject>();
                if (Check(context))
                {
                    if (!triggered)
                        Fire(true, newTargets);
                }
                else if (triggered)
                    Fire(false, newTargets);
            }));
            // Repeats the target handler for changes to compareTo. The lambda captures the
            // listening context, so no context field is needed.
            subscriptions.Add(compareTo.Subscribe(context, delegate (CATEvent obj)
            {
                newTargets = new List<GameObject>();
                if (Check(context))
                {
                    if (!triggered)
                        Fire(true, newTargets);
                }
                else if (triggered)
                    Fire(false, newTargets);
            }));
            return deferred;
        }

        bool Check(CATContext context)
        {
            bool result = false;
            // Only Equal and NotEqual are handled. Any other comparison type leaves the result
            // false, so the trigger never fires true.
            switch (comparison)
            {
                case ComparisonType.Equal:
                    result = Compare(context);
                    break;
                case ComparisonType.NotEqual:
                    result = !Compare(context);
                    break;
            }
            return result;
        }

        bool Compare(CATContext context)
        {
            string targetValue = target.GetValue(context);
            string compareVal = compareTo.GetValue(context);
            // For example, with target "fireball" and compareTo "fire", equality fails; the match
            // succeeds only when contains is set.
            if (targetValue.Equals(compareVal) || (contains && targetValue.Contains(compareVal)))
            {
                // Targets are added whenever the strings match, so under NotEqual they are
                // collected only when the check itself fails.
                if (target.referenceTarget.type != CATargetType.Owner)
                    newTargets.AddRange(target.referenceTarget.GetTargets(context));
                return true;
            }
            return false;
        }

        public override void StopListening()
        {
            if (!IsListening)
                return;
            for (int i = 0; i < subscriptions.Count; i++)
            {
                if (subscriptions[i] == null)
                    continue;
                subscriptions[i].Unsubscribe();
            }
            // The list is emptied after unsubscribing, so a later stop finds nothing left to
            // release.
            subscriptions.Clear();
            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            // Passes each field object directly, rather than looking it up by name.
            results.AddRange(ValidateField("target", target));
            results.AddRange(ValidateField("compareTo", compareTo));
            return results;
        }
    }
}
