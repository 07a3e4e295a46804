using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;
namespace EldeVia.CAT
{
    /// <summary>
    /// Trigger that fires when movement on the 'axisName' is detected.
    /// </summary>
    /// 
    /// <param name="axisName">The input axis name to listen to. This needs to be set on Edit-> Project Settings-> Input.</param>
    /// <param name="comparisonType">The type of comparison to use on the axis. Set to None to trigger on any change.</param>
    /// <param name="range">For use in the range comparison type to specify the range.</param>
    /// 
    [CATegory("Trigger/Input"), CATDescription("Trigger that fires when movement on the 'axisName' is detected.",
        "axisName: The input axis name to listen to. This needs to be set on Edit-> Project Settings-> Input.",
        "comparisonType: The type of comparison to use on the axis. Set to None to trigger on any change.",
        "range: For use in the range comparison type to specify the range."
    )]
    public class InputAxisTrigger : CATrigger
    {
        /// <summary>
        /// The axis name to listen to. This needs to be set on Edit-> Project Settings-> Input.
        /// </summary>
        [Tooltip("The axis name to listen to. This needs to be set on Edit-> Project Settings-> Input.")]
        public StringValue axisName;
        /// <summary>
        /// The value the target should be compared against.
        /// </summary>
        [Tooltip("The value the target should be compared against.")]
        public FloatValue comparison;
        /// <summary>
        /// The type of comparison to make.
        /// </summary>
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType = ComparisonType.None;
        /// <summary>
        /// If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.
        /// </summary>
        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public FloatValue range;
        
        private CATContext cachedContext;
        private float previousAxisValue;

        public override Deferred StartListening(
            CATContext context,
            TriggerCallback callback)
        {
            // A repeated start returns the base result without reseeding the baseline or the
            // cached context.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            cachedContext = context;
            // Seeds the baseline so the first frame does not treat the resting axis value as
            // movement.
            previousAxisValue = InputWrapper.GetAxis(axisName.GetValue(context));
            if (checkOnStart)
            {
                // Because the baseline was just read, this check fires only if the axis changes
                // between the two reads.
                Check();
            }
            return d;
        }

        private void Update()
        {
            if (IsListening)
            {
                Check();
            }
        }

        private void Check()
        {
            float newAxisValue = InputWrapper.GetAxis(axisName.GetValue(cachedContext));
            // Comparisons run only on frames where the axis value changed, so a value held
            // steadily in range fires once, not every frame.
            if (!newAxisValue.Equals(previousAxisValue))
            {
                if (comparisonType.Equals(ComparisonType.None))
                {
                    Fire(true, new List<GameObject>());
                }
                else if(!comparisonType.Equals(ComparisonType.None))
                {
                    CheckComparison(newAxisValue);
                }
                // Updated even when the comparison fails, so a matching value must be left and
                // reached again before it fires again.
                previousAxisValue = newAxisValue;
            }
        }

        /// <summary>
        /// Fires only true; a failed comparison sends no false event.
        /// </summary>
        private void CheckComparison(float axisVal)
        {
            switch (comparisonType)
            {
                case ComparisonType.Equal:
                    if (axisVal.Equals(comparison.GetValue(cachedContext)))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
                case ComparisonType.NotEqual:
                    if (!axisVal.Equals(comparison.GetValue(cachedContext)))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
                case ComparisonType.GreaterThan:
                    if (axisVal > comparison.GetValue(cachedContext))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
                case ComparisonType.GreaterThanOrEqualTo:
                    if (axisVal >= comparison.GetValue(cachedContext))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
                case ComparisonType.LessThan:
                    if (axisVal < comparison.GetValue(cachedContext))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
                case ComparisonType.LessThanOrEqualTo:
                    if (axisVal <= comparison.GetValue(cachedContext))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
                case ComparisonType.InRange:
                    // The comparison value is used as the lower bound and range as the upper
                    // bound, not as a distance from the comparison; for example comparison 0.2 and
                    // range 0.8 match axis values from 0.2 to 0.8.
                    if (IsInRange(axisVal, comparison.GetValue(cachedContext), range.GetValue(cachedContext)))
                    {
                        Fire(true, new List<GameObject>());
                    }
                    break;
            }
        }

        private bool IsInRange(float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            base.StopListening();
            cachedContext = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField(nameof(axisName)));
            results.AddRange(ValidateField(nameof(comparison)));
            results.AddRange(ValidateField(nameof(range)));

            if (!axisName.IsReference && string.IsNullOrEmpty(axisName.value))
            {
                results.Add(ValidationResult.Warning(this, nameof(axisName), "No reference and the value is empty."));
            }

            return results;
        }
    }
}
