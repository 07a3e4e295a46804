/*
 * Writes Animator parameters on each targeted object that has an Animator with the named
 * parameter: a float, an integer, or a trigger. The float and integer actions record every
 * Animator they change, and its previous value, in parallel lists during Run. With revertOnStop
 * set, they stay running until Stop writes those values back. Without it, Run calls Stop straight
 * away and the new values stay. The trigger action fires once and records nothing. Each Validate
 * adds field checks plus warnings for a missing target and a blank literal parameter name.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    /// <summary>
    /// Sets a specified float parameter value on a target(s) Animator.
    /// </summary>
    [CATegory("Action/Animation")]
    [CATDescription("Sets a float value to a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the float parameter of. Requires an Animator component.",
        "parameterName: The name of the float parameter on the target you want to change.",
        "value: The new float value to set to the parameter.",
        "revertOnStop: When this Action stops, should the previous value of the parameter be reset?")]
    public class SetFloatAnimationParamAction : CATAction
    {
        [Tooltip("The object(s) to access the float parameter of. Requires an Animator component.")]
        public CATarget target;
        [Tooltip("The name of the float parameter on the target you want to change.")]
        public StringValue parameterName;
        [Tooltip("The new float value to set to the parameter.")]
        public FloatValue value;
        [Tooltip("When this Action stops, should the previous value of the parameter be reset?")]
        public bool revertOnStop;

        /// <summary>
        /// originalValues and originalTargets are parallel: index i of each describes the same
        /// Animator. Both are filled only in Run, and Stop walks them by the count of
        /// originalTargets.
        /// </summary>
        private List<float> originalValues;
        private List<Animator> originalTargets;
        /// <summary>
        /// The name is resolved once per Run and reused by Stop, so the revert writes to the same
        /// parameter that Run changed.
        /// </summary>
        private string cachedParameterName;

        /// <summary>
        /// IsContinuous and IsInstant are always opposites, and revertOnStop alone picks between
        /// them.
        /// </summary>
        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        /// <summary>
        /// While already running, Run only delegates to the base. The lists and cached name from
        /// the first run are not replaced, so Stop still restores the values captured then.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            // The lists are recreated on each fresh run, so entries from an earlier run are never
            // reverted again.
            originalValues = new List<float>();
            originalTargets = new List<Animator>();
            cachedParameterName = parameterName.GetValue(context);

            target.WithTargets(context, (obj) =>
            {
                Animator anim = obj.GetComponent<Animator>();

                // Objects with no Animator, or whose Animator lacks the parameter, are skipped and
                // not recorded. For example, three targets where one has no Animator give two
                // entries, and Stop touches only those two.
                if (anim != null && anim.HasParameter(cachedParameterName))
                {
                    originalTargets.Add(anim);
                    // The current value is read before the write so the recorded value is the one
                    // to restore.
                    originalValues.Add(anim.GetFloat(cachedParameterName));
                    // value is resolved inside the loop, once for each matching Animator.
                    anim.SetFloat(cachedParameterName, value.GetValue(context));
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            // Stop does nothing and returns false when the action is not running.
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                // Values are restored only when revertOnStop is set; otherwise the new values are
                // left in place and only the base Stop runs.
                for (int i = 0; i < originalTargets.Count; i++)
                    originalTargets[i].SetFloat(cachedParameterName, originalValues[i]);
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parameterName"));
            results.AddRange(ValidateField("value"));

            // The null check on target comes first, so the type check never runs on a missing
            // target.
            if (target != null && target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            // Only a literal name is checked, because a referenced name is known only when a
            // context resolves it at run time.
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value))
                results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }

    /// <summary>
    /// Sets a specified integer parameter value on a target(s) Animator.
    /// </summary>
    [CATegory("Action/Animation")]
    [CATDescription("Sets a float value to a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the float parameter of. Requires an Animator component.",
        "parameterName: The name of the float parameter on the target you want to change.",
        "value: The new float value to set to the parameter.",
        "revertOnStop: When this Action stops, should the previous value of the parameter be reset?")]
    public class SetIntegerAnimationParamAction : CATAction
    {
        /// <summary>
        /// Follows the same run, record and revert steps as the float action, reading and writing
        /// integers through GetInteger and SetInteger.
        /// </summary>
        [Tooltip("The object(s) to access the float parameter of. Requires an Animator component.")]
        public CATarget target;
        [Tooltip("The name of the float parameter on the target you want to change.")]
        public StringValue parameterName;
        [Tooltip("The new float value to set to the parameter.")]
        public IntegerValue value;
        [Tooltip("When this Action stops, should the previous value of the parameter be reset?")]
        public bool revertOnStop;

        /// <summary>
        /// Parallel lists again: originalValues[i] is the integer that originalTargets[i] held
        /// before this run.
        /// </summary>
        private List<int> originalValues;
        private List<Animator> originalTargets;
        private string cachedParameterName;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalValues = new List<int>();
            originalTargets = new List<Animator>();
            // Cached so that Stop restores the same parameter name that Run resolved.
            cachedParameterName = parameterName.GetValue(context);

            target.WithTargets(context, (obj) =>
            {
                Animator anim = obj.GetComponent<Animator>();

                // Targets without a matching Animator parameter are skipped and never added to the
                // revert lists.
                if (anim != null && anim.HasParameter(cachedParameterName))
                {
                    originalTargets.Add(anim);
                    originalValues.Add(anim.GetInteger(cachedParameterName));
                    anim.SetInteger(cachedParameterName, value.GetValue(context));
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                // Restores the recorded integers when revertOnStop is set; without it, the loop is
                // skipped.
                for (int i = 0; i < originalTargets.Count; i++)
                    originalTargets[i].SetInteger(cachedParameterName, originalValues[i]);
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parameterName"));
            results.AddRange(ValidateField("value"));

            // Same warning as the float action when the target type is None.
            if (target != null && target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value))
                results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }

    /// <summary>
    /// Sets a specified trigger parameter on a target(s) Animator.
    /// </summary>
    [CATegory("Action/Animation")]
    [CATDescription("Sets a trigger on a specified parameter on the targeted Animatior(s).",
        "target: The object(s) to access the trigger parameter of. Requires an Animator component.",
        "parameterName: The name of the boolean parameter on the target you want to change.")]
    public class SetTriggerAnimationParamAction : CATInstantAction
    {
        [Tooltip("Sets boolean value to a specified paramter on the targeted Animatior(s)")]
        public CATarget target;
        [Tooltip("The name of the boolean parameter on the target you want to change.")]
        public StringValue parameterName;

        /// <summary>
        /// A trigger is fired once and nothing is recorded, so there is no revert step and no Stop
        /// override.
        /// </summary>
        protected override void DoAction(CATContext context)
        {
            string cachedParameterName = parameterName.GetValue(context);

            target.WithTargets(context, (obj) =>
            {
                Animator anim = obj.GetComponent<Animator>();

                // Skips objects whose Animator is missing or lacks the named parameter, so no
                // SetTrigger call is made for them.
                if (anim != null && anim.HasParameter(cachedParameterName))
                    anim.SetTrigger(cachedParameterName);
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("parameterName"));

            if (target != null && target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));

            // A blank literal name would make every Animator fail the parameter check, so the
            // action would do nothing; references are not checked here.
            if (parameterName != null && !parameterName.IsReference && string.IsNullOrEmpty(parameterName.value))
                results.Add(ValidationResult.Warning(this, "parameterName", "This value is blank, which is probably not what you want."));

            return results;
        }
    }
}
