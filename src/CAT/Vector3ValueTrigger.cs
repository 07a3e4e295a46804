/*
 * Fires a trigger when a relation between two vectors starts or stops holding. The relation is
 * either exact equality or inequality, or a scalar derived from the vectors (target magnitude, dot
 * product or distance) compared with a float scalar, optionally within a tolerance range.
 * StartListening can check once at start, stores the context, and subscribes HandleEvent to
 * changes of target, comparison, scalar and range. Each change reruns Check and fires only on
 * transitions. Fires pass newTargets, which is created empty at start and which nothing in this
 * class fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATDescription("Triggers if the target value fulfils the comparison type of the comparison value.", new string[] { "target: The target vector to compare.", "comparisonType: The type of comparison to make.", "comparison: The vector value the target should be compared against.", "scalarComparison: Comparison for magnitude, dot product, and distance.", "scalar: Used for scalar comparison.", "range: If using the Range Comparison Type, the range in which the target value must be compared to the comparison value." })]
    [CATegory("Trigger/Values")]
    public class Vector3ValueTrigger : CATrigger
    {
        [Tooltip("The target vector to compare.")]
        public Vector3Value target = new Vector3Value(CATargetType.Owner);

        [Tooltip("The type of comparison to make.")]
        public VectorComparisonType comparisonType;

        [Tooltip("The vector that will be compared against.")]
        public Vector3Value comparison;

        [Tooltip("Comparison for magnitude, dot product, and distance.")]
        public ComparisonType scalarComparison;

        [Tooltip("Used for scalar comparison")]
        public FloatValue scalar;

        [Tooltip("Range used for scalar comparison")]
        public FloatValue range;

        List<EventSubscription> subscriptions;
        CATContext context;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            if (IsListening)
                return base.StartListening(context, callback);
            Deferred deferred = base.StartListening(context, callback);
            subscriptions = new List<EventSubscription>();
            // Created before the check below. Nothing in this class adds to it, so the fires pass
            // this list as created.
            newTargets = new List<GameObject>();
            if (checkOnStart && Check(context))
                Fire(true, newTargets);
            // The context is stored before subscribing, because HandleEvent must evaluate all four
            // values in it.
            this.context = context;
            subscriptions.Add(target.Subscribe(context, HandleEvent));
            subscriptions.Add(comparison.Subscribe(context, HandleEvent));
            subscriptions.Add(scalar.Subscribe(context, HandleEvent));
            subscriptions.Add(range.Subscribe(context, HandleEvent));
            return deferred;
        }

        // Fires true only when the check starts passing and false only when it stops. Repeated
        // passes or failures fire nothing.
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

        bool Check(CATContext context)
        {
            Vector3 val = target.GetValue(context);
            Vector3 comp = comparison.GetValue(context);
            float scalarComp = 0;
            // Equal and NotEqual return straight away using Vector3 equality, which Unity tests
            // approximately; scalar and range are ignored for them.
            switch (comparisonType)
            {
                case VectorComparisonType.Equal:
                    return val == comp;
                case VectorComparisonType.NotEqual:
                    return val != comp;
                // Magnitude uses only the target, so the comparison vector plays no part.
                case VectorComparisonType.Magnitude:
                    scalarComp = val.magnitude;
                    break;
                case VectorComparisonType.DotProduct:
                    scalarComp = Vector3.Dot(val, comp);
                    break;
                case VectorComparisonType.Distance:
                    // For example, a target at (0,0,0) and a comparison at (3,4,0) give a distance
                    // of 5.
                    scalarComp = (comp - val).magnitude;
                    break;
            }
            float scal = scalar.GetValue(context), rangeVal = range.GetValue(context);
            switch (scalarComparison)
            {
                case ComparisonType.Equal:
                    // Equality here is exact float equality, with no tolerance.
                    return scal == scalarComp;
                case ComparisonType.NotEqual:
                    return scal != scalarComp;
                // The derived value is on the left: GreaterThan means the magnitude, dot product
                // or distance exceeds the scalar.
                case ComparisonType.GreaterThan:
                    return scalarComp > scal;
                case ComparisonType.GreaterThanOrEqualTo:
                    return scalarComp >= scal;
                case ComparisonType.LessThan:
                    return scalarComp < scal;
                case ComparisonType.LessThanOrEqualTo:
                    return scalarComp <= scal;
                case ComparisonType.InRange:
                    // For example, with scalar 5 and range 0.5, a distance of 5.3 differs by 0.3
                    // and passes, while 5.6 fails.
                    return Math.Abs(scalarComp - scal) <= rangeVal;
                // Any other comparison type logs a warning and counts as failing.
                default:
                    Debug.LogWarning("Invalid comparison type!", this.gameObject);
                    return false;
            }
        }

        public override void StopListening()
        {
            if (!IsListening)
                return;
            // Null entries are skipped. The list is not cleared; StartListening replaces it.
            for (int i = 0; i < subscriptions.Count; i++)
            {
                if (subscriptions[i] != null)
                    subscriptions[i].Unsubscribe();
            }
            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("comparison"));
            results.AddRange(ValidateField("scalar"));
            results.AddRange(ValidateField("range"));
            // Only a literal range is checked. A negative range could never satisfy InRange,
            // because an absolute difference is never below zero.
            if (!range.IsReference && range.value < 0)
                results.Add(ValidationResult.Error(this, "range", "Range must be greater than 0."));
            return results;

        }
    }
}
