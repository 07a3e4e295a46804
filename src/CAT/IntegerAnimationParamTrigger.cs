/*
 * Tracks an integer parameter on every Animator reached through the target and turns the number of
 * animators passing a comparison into true or false Fire calls. StartListening builds the set of
 * animators once, skipping objects without an Animator or without the parameter, and stores each
 * one's starting value. Update forwards to Check on every listening frame. Check evaluates
 * comparisonType per animator and then applies evaluationRequirement to the count, firing only
 * when the inherited triggered flag disagrees with the result. StopListening clears everything
 * that Check reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
namespace EldeVia.CAT
{
    /// <summary>
    /// Trigger that fires when an integer parameter on one or more Animator components changes.
    /// </summary>
    /// 
    /// <param name="target">The object(s) where the Animator component can be found.</param>
    /// <param name="parameterName">The name of the integer animation parameter to look for.</param>
    /// <param name="comparison">The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.</param>
    /// 
    [CATegory("Trigger/Animation"), CATDescription("Trigger that fires when an integer parameter on one or more Animator components changes.",
        "target: The object(s) where the Animator component can be found.",
        "parameterName: The name of the integer animation parameter to look for.",
        "comparison: The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires."
    )]
    public class IntegerAnimationParamTrigger : CATrigger
    {
        /// <summary>
        /// The object(s) where the Animator components can be found.
        /// </summary>
        [Tooltip("The object(s) where the Animator components can be found.")]
        public CATarget target;
        
        /// <summary>
        /// The name of the integer animation parameter to look for.
        /// </summary>
        [Tooltip("The name of the integer animation parameter to look for.")]
        public StringValue parameterName;
        
        /// <summary>
        /// The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.
        /// </summary>
        [Tooltip("The value to compare the parameter value against. The result of the comparison is the state that is passed when this Trigger Fires.")]
        public IntegerValue comparison;
        
        /// <summary>
        /// If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.
        /// </summary>
        [Tooltip("If using the Range Comparison Type, the range in which the target value must be compared to the comparison value.")]
        public IntegerValue range;
        /// <summary>
        /// The type of comparison to make.
        /// </summary>
        [Tooltip("The type of comparison to make.")]
        public ComparisonType comparisonType = ComparisonType.None;
        /// <summary>
        /// Parameters for if the evaluation passes or fails.
        /// </summary>
        [Tooltip("Parameters for if the evaluation passes or fails.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// Per-animator last value. ComparisonType.None measures change against it; the other types
        /// overwrite it only for animators that pass.
        /// </summary>
        private Dictionary<Animator, int> animatorStates;
        /// <summary>
        /// Reusable key buffer whose length equals the number of tracked animators. Check copies
        /// the keys into it so values can be written to animatorStates during the loop without
        /// enumerating the dictionary itself.
        /// </summary>
        private Animator[] animatorList;
        /// <summary>
        /// Holds the integer parameter's name, resolved at start; edits to parameterName take
        /// effect only on the next StartListening.
        /// </summary>
        private string boolParamName;
        /// <summary>
        /// Used by Check to resolve comparison and range anew each frame.
        /// </summary>
        private CATContext context;

        public override Deferred StartListening(
            CATContext context,
            TriggerCallback callback)
        {
            // Rebuilt on every start, so animators from a previous listen are not carried over.
            animatorStates = new Dictionary<Animator, int>();
            boolParamName = parameterName.GetValue(context);
            this.context = context;
            // Targets whose object has no Animator, or whose Animator fails HasParameter for the
            // name, are left out of tracking.
            target.WithTargets(context, (obj) =>
            {
                Animator anim = obj.GetComponent<Animator>();
                if (anim == null)
                {
                    return;
                }
                
                if (!anim.HasParameter(parameterName.GetValue(context)))
                {
                    return;
                }
                // Add throws ArgumentException on a repeated Animator, so each target must lead to
                // a different one.
                animatorStates.Add(anim, anim.GetInteger(boolParamName));
            });
            // Sized here because the number of tracked animators is final only once WithTargets
            // has finished.
            animatorList = new Animator[animatorStates.Count];
            // Base listening starts only after the dictionary, buffer and context are in place.
            return base.StartListening(context, callback);
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                // When not listening, nothing is cleared.
                return;
            }
            base.StopListening();
            boolParamName = string.Empty;
            // After this, Check has no collections to read until the next StartListening.
            animatorStates = null;
            animatorList = null;
            context = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField(nameof(target), target));

            // A None target means nothing is tracked, so this is only warned about.
            if (target != null && target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, nameof(target), "Target is set to None, which will cause this trigger to have no effect."));
            }

            // The warning looks only at the literal value and is skipped when parameterName is
            // null.
            if (parameterName != null)
            {
                if (string.IsNullOrEmpty(parameterName.value))
                {
                    results.Add(ValidationResult.Warning(this, nameof(parameterName), "No parameter name is set, the trigger will have no effect."));
                }
            }

            return results;
        }

        private void Update()
        {
            // Guards Check, which reads the collections that StartListening creates.
            if (!IsListening)
            {
                return;
            }
            Check();
        }
        
        /// <summary>
        /// Runs every frame while listening and fires true or false, from the evaluation
        /// requirement, only when the result changes.
        /// </summary>
        private void Check()
        {
            // Every slot of the buffer is refilled on each call because its length matches the key
            // count.
            animatorStates.Keys.CopyTo(animatorList, 0);
            // Both the pass count and the list of passing objects are rebuilt from scratch on each
            // call.
            int count = 0;
            List<GameObject> triggeredObjects = new List<GameObject>();
            foreach (Animator animator in animatorList)
            {
                int newValue = animator.GetInteger(boolParamName);
                // Looked up per animator, so a changed comparison applies on the current frame.
                int comparisonVal = comparison.GetValue(context);
                
                // In the default unchecked context, a difference outside the int range wraps
                // around instead of throwing. For example, a parameter of 7 against a comparison
                // of 4 gives 3, which passes GreaterThan, GreaterThanOrEqualTo and NotEqual but
                // fails the less-than cases.
                int difference = newValue - comparisonVal;
                switch (comparisonType)
                {
                    case ComparisonType.Equal:
                        if (difference == 0)
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.GreaterThan:
                        if (difference > 0)
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.GreaterThanOrEqualTo:
                        if (difference >= 0)
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.InRange:
                        // Passes when the distance from the comparison is at most range. With
                        // comparison 10 and range 3, the values 7 through 13 pass, while 6 gives 4
                        // and fails.
                        if (Math.Abs(difference) <= range.GetValue(context))
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.LessThan:
                        if (difference < 0)
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.LessThanOrEqualTo:
                        if (difference <= 0)
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.NotEqual:
                        if (difference != 0)
                        {
                            count++;
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                        }
                        break;
                    case ComparisonType.None:
                        // Ignores comparison and measures against this animator's stored value, so
                        // only animators whose value moved since the last recorded change are
                        // counted. If 2 is stored and the parameter reads 5, it counts now; if it
                        // still reads 5 on the next frame, it does not.
                        if (newValue != animatorStates[animator])
                        {
                            animatorStates[animator] = newValue;
                            triggeredObjects.Add(animator.gameObject);
                            count++;
                        }
                        break;
                }
            }

            // A branch fires true only when triggered is false and fires false only when triggered
            // is true, so repeated frames with the same outcome do not fire again.
            switch (evaluationRequirement)
            {
                case EvaluationRequirement.All:
                    // An empty animator set makes Length and count both 0, which meets All.
                    if (!triggered && animatorList.Length == count)
                    {
                        Fire(true, triggeredObjects);
                    }
                    else if (triggered && animatorList.Length != count)
                    {
                        Fire(false, triggeredObjects);
                    }
                    break;
                case EvaluationRequirement.Any:
                    // Under ComparisonType.None, a frame with no value change leaves count at 0
                    // and meets the false branch if triggered is set.
                    if (!triggered && count > 0)
                    {
                        Fire(true, triggeredObjects);
                    }
                    else if (triggered && count == 0)
                    {
                        Fire(false, triggeredObjects);
                    }
                    break;
                case EvaluationRequirement.None:
                    // Met when nothing passes, which also holds when no animators are tracked.
                    if (!triggered && count == 0)
                    {
                        Fire(true, triggeredObjects);
                    }
                    else if (triggered && count > 0)
                    {
                        Fire(false, triggeredObjects);
                    }
                    break;
                case EvaluationRequirement.One:
                    // Exactly one passing animator is required; zero or several count as not met.
                    if (!triggered && count == 1)
                    {
                        Fire(true, triggeredObjects);
                    }
                    else if (triggered && count != 1)
                    {
                        Fire(false, triggeredObjects);
                    }
                    break;
            }
        }
    }
}
