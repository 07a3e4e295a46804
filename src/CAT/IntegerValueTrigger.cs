/*
 * Watches an integer value and fires a trigger when a comparison against another integer starts or
 * stops holding. StartListening can check once at start. It then subscribes HandleEvent to changes
 * of target, comparison and range. Each change reruns Check, which fires true on the passing edge
 * and false on the failing edge. The listening context is kept in a field because the handler has
 * no context of its own. StopListening unsubscribes every entry that is not null.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.", new string[] { "target: The target integer to compare.", "comparisonType: The type of comparison to make.", "comparison: The float value the target should be compared against.", "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value." })]
    [CATegory("Trigger/Values")]
    public class IntegerValueTrigger : CATrigger
    {
        [Tooltip("The target integer to compare.")]
        public IntegerValue target = new IntegerValue(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType;

        [Tooltip("The value the target should be compared against.")]
        public IntegerValue comparison;

        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public IntegerValue range;

        List<EventSubscription> subscriptions;
        CATContext context;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A repeat call while already listening skips all setup and only passes through to the
            // base.
            if (IsListening)
                return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);
            // This list must exist before the check below, because Check clears and refills it.
            newTargets = new List<GameObject>();
            subscriptions = new List<EventSubscription>();
            // With checkOnStart set, a comparison that already holds fires at once, before any
            // value changes.
            if (checkOnStart && Check(context))
                Fire(true, newTargets);
            // The context is stored before subscribing, so HandleEvent can evaluate values in it
            // when events arrive.
            this.context = context;
            subscriptions.Add(target.Subscribe(context, HandleEvent));
            subscriptions.Add(comparison.Subscribe(context, HandleEvent));
            subscriptions.Add(range.Subscribe(context, HandleEvent));
            return deferred;
        }

        // Fires only on transitions. For example, with GreaterThan 4, a target moving from 3 to 5
        // fires true, a later move to 6 does nothing, and a drop to 2 fires false.
        void HandleEvent(CATEvent obj)
        {
            if (Check(context))
            {
                if (!triggered)
                    Fire(true, newTargets);
            }
            else if (triggered)
                Fire(false, newTargets);
        }

        // Refills the fire targets as a side effect on each passing check, so a later false fire
        // still passes the targets of the last passing check.
        bool Check(CATContext context)
        {
            int val = target.GetValue(context);
            int comp = comparison.GetValue(context);
            // The range value is read on every check, whatever the comparison type.
            if (ComparisonUtilities.Compare(comparisonType, val, comp, range.GetValue(context)))
            {
                newTargets.Clear();
                // A target read from the owner adds no objects, so the fired list stays empty in
                // that case.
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
            // Null entries are skipped. The list itself is not cleared; StartListening replaces
            // it.
            for (int i = 0; i < subscriptions.Count; i++)
            {
                if (subscriptions[i] != null)
                    subscriptions[i].Unsubscribe();
            }
            base.StopListening();
        }

        // Appends the validation results of the three value fields, looked up by name, to the base
        // results.
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("comparison"));
            results.AddRange(ValidateField("range"));
            return results;
        }
    }
}
