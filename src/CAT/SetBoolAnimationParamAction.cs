/*
 * Sets a bool parameter on the Animator of each targeted object, and when revertOnStop is set,
 * puts the earlier values back when the action stops. Run resolves the parameter name once,
 * records each touched Animator with its prior value in two parallel lists, then writes the new
 * value. Stop walks those lists to restore the old values. Without revertOnStop, the action
 * reports itself as instant and stops itself at the end of Run.
 */
using System.Collections.Generic;
using EldeVia.CAT.Extensions;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    /// <summary>
    /// Changes the boolean value of a specified parameter in an Animator. Can revert to it's old value when action expires.
    /// </summary>
    [CATegory("Action/Animation"), CATDescription("Sets a boolean value to a specified parameter on the targeted Animatior(s).", "target: The object(s) to access the boolean parameter of. Requires an Animator component.", "parameterName: The name of the boolean parameter on the target you want to change.", "value: The new boolean value to set to the parameter.", "revertOnStop: When this Action stops, should the previous value of the parameter be reset?")]
    public class SetBoolAnimationParamAction : CATAction
    {
        /// <summary>The object(s) to access the boolean parameter of. Requires an Animator component.</summary>
        [Tooltip("Sets boolean value to a specified paramter on the targeted Animatior(s)")]
        public CATarget target;
        /// <summary>The name of the boolean parameter on the target you want to change.</summary>
        [Tooltip("The name of the boolean parameter on the target you want to change.")]
        public StringValue parameterName;
        /// <summary>The new boolean value to set to the parameter.</summary>
        [Tooltip("The new boolean value to set to the parameter.")]
        public BoolValue value;
        /// <summary>When this Action stops, should the previous value of the parameter be reset?</summary>
        [Tooltip("When this Action stops, should the previous value of the parameter be reset?")]
        public bool revertOnStop;

        /// <summary>
        /// Parallel to originalTargets: entry i is the value that the Animator at index i held
        /// before Run changed it.
        /// </summary>
        List<bool> originalValues;
        List<Animator> originalTargets;

        /// <summary>
        /// Stored because Stop receives no context, so the name cannot be resolved again there.
        /// </summary>
        string cachedParameterName;

        public SetBoolAnimationParamAction()
        {
            
        }

        /// <summary>
        /// revertOnStop decides the kind of action: continuous when a revert is pending, instant
        /// otherwise. The two properties always return opposite values.
        /// </summary>
        public override bool IsContinuous
        {
            get { return revertOnStop; }
        }

        public override bool IsInstant
        {
            get
            {
                return !revertOnStop;
            }
        }

        public override Deferred Run(CATContext context)
        {
            // A repeat Run while the action is running goes only to the base class, so the values
            // recorded by the first Run are not overwritten with values that were already changed.
            if (IsRunning)
                return base.Run(context);

            var ret = base.Run(context);

            originalValues = new List<bool>();
            originalTargets = new List<Animator>();

            cachedParameterName = parameterName.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj)
            {
                Animator anim = obj.GetComponent<Animator>();
                // Objects with no Animator, or whose Animator fails the HasParameter check, are
                // skipped and add no entry, so both lists stay the same length.
                if (anim != null && anim.HasParameter(cachedParameterName))
                {
                    originalTargets.Add(anim);
                    originalValues.Add(anim.GetBool(cachedParameterName));
                    anim.SetBool(cachedParameterName, value.GetValue(context));
                }
            });

            if (!revertOnStop)
            {
                // There is nothing to restore, so the action ends at once.
                Stop();
            }

            return ret;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;
            
            if (revertOnStop)
            {
                for (int i = 0; i < originalTargets.Count; i++)
                {
                    // Example: an Animator held true and Run set it to false; entry 0 holds true,
                    // so this puts true back.
                    originalTargets[i].SetBool(cachedParameterName, originalValues[i]);
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            var list = base.Validate();
            list.AddRange(ValidateField("target"));
            list.AddRange(ValidateField("parameterName"));
            list.AddRange(ValidateField("value"));
            if (target != null && target.type == CATargetType.None)
            {
                list.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }
            // Only a literal blank name is flagged; a reference cannot be checked until run time.
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value))
            {
                list.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));
            }
            return list;
        }
    }
}
