/*
 * Gathers targets for an ability effect and runs its child actions on them. CollectTargets takes
 * targets from the child conditions, either all at once or progressively with each condition
 * narrowing the previous result. With no conditions it uses the incoming context, and in both
 * cases it keeps only targets the parent Ability reports in range of the context owner. DoAction
 * builds a context around those targets and either runs the non-stop and stop actions directly or
 * copies them under a new AppliedEffectGroup object that is destroyed when its run completes.
 * HasTargets reuses the same collection so a caller can first ask whether the group would hit
 * anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;

namespace EldeVia.RPG.Abilities
{
    /// <summary>
    /// On Duration and Permanent the effects are copied onto a new object, which then outlives this
    /// action; Instant runs them in place.
    /// </summary>
    [CATegory("RPG/Abilities", 0, 1)]
    [CATAllowSubObjects(new System.Type[] { typeof(CATCondition), typeof(CATAction) })]
    [CATAllowChildActionTypes(CATActionType.Stop)]
    [CATDescription("Defines one or more ability effects that are performed on a set of targets. " +
        "Conditions childed to this object will be run to gather targets and actions underneath will be run on those targets.",
        "targetCollectionMethod: How to collect targets.",
        "durationType: whether this is instant or has a duration.",
        "duration: if a duration effect group, this is the duration.",
        "requiresTarget: If set to false, no target is required.")]
    public class EffectGroup : CATYieldAction
    {
        /// <summary>
        /// How to collect targets.
        /// All = Add all targets, then run the check.
        /// Progressive = Check the first condition, then legal targets are given to the next check, etc.
        /// </summary>
        [Tooltip("How to collect targets.")]
        public EffectGroupTargetCollectionMethod targetCollectionMethod;

        /// <summary>
        /// If this is false, no target is required by this effect group.
        /// </summary>
        [Tooltip("If set to false, no target is required.")]
        public BoolValue requiresTarget = new BoolValue(true);

        /// <summary>
        /// whether this is instant or has a duration.
        /// </summary>
        [Tooltip("whether this is instant or has a duration.")]
        public EffectGroupDurationType durationType;

        /// <summary>
        /// if a duration effect group, this is the duration.
        /// </summary>
        [Tooltip("if a duration effect group, this is the duration.")]
        public FloatValue duration;

        /// <summary>
        /// Get the conditions that need to be checked.
        /// </summary>
        /// <returns>list of conditions</returns>
        public List<CATCondition> Conditions
        {
            get
            {
                // Recomputed from the child objects on every access, so code that uses the list
                // repeatedly keeps a local copy, as CollectProgressiveTargets does.
                return FilterChildren<CATCondition>();
            }
        }

        /// <summary>
        /// Get any non-stop actions.
        /// </summary>
        public List<CATAction> Actions
        {
            get
            {
                return FilterChildren<CATAction>((CATAction act) =>
                {
                    // Actions marked as Stop are left out here and returned by StopActions
                    // instead, so each child action falls in exactly one of the two lists.
                    return !act.HasActionType(CATActionType.Stop);
                });
            }
        }

        /// <summary>
        /// Get a list of stop actions.
        /// </summary>
        public List<CATAction> StopActions
        {
            get
            {
                return FilterChildren<CATAction>((CATAction act) =>
                {
                    return act.HasActionType(CATActionType.Stop);
                });
            }
        }

        /// <summary>
        /// Gather a list of targets from the conditions.
        /// </summary>
        /// <returns>list of targets</returns>
        public Deferred CollectTargets(CATContext context)
        {
            Deferred dfrd = null;
            // With no conditions the context's own targets are used unchanged, whatever
            // targetCollectionMethod says.
            if (Conditions.Count == 0)
            {
                dfrd = Deferred.Succeed(context.targets);
            }
            else
            {
                switch (targetCollectionMethod)
                {
                    case EffectGroupTargetCollectionMethod.All:
                        {
                            var targets = new List<GameObject>();
                            // CheckConditions is given the list to fill, and the callback discards
                            // its result and passes on the filled list instead.
                            dfrd = CheckConditions(Conditions, context, targets)
                                .AddCallback((object res, object[] p) =>
                                {
                                    return targets;
                                });
                            break;
                        }
                    case EffectGroupTargetCollectionMethod.Progressive:
                        {
                            dfrd = new Deferred();
                            // The Deferred is completed later by the coroutine, so the range
                            // filter below runs only after the last condition has reported.
                            StartCoroutine(CollectProgressiveTargets(context, dfrd));
                            break;
                        }
                    default:
                        {
                            dfrd = Deferred.Succeed(context.targets);
                            break;
                        }
                }
            }

            // Whichever branch produced the list, a target is kept only if the Ability found in a
            // parent passes CheckRange from the context owner to that target. For example, five
            // collected targets of which two are in range yield a list of two.
            return dfrd.AddCallback((object res, object[] p) =>
            {
                var targets = res as List<GameObject>;

                var newTargets = new List<GameObject>();
                var ability = GetComponentInParent<Ability>();

                for (int index = 0; index < targets.Count; ++index)
                {
                    if (ability.CheckRange(context, context.owner, targets[index]))
                    {
                        newTargets.Add(targets[index]);
                    }
                }

                return newTargets;
            });
        }

        public IEnumerator CollectProgressiveTargets(CATContext context, Deferred dfrd)
        {
            List<GameObject> targets = null;
            var conditions = Conditions;

            var newContext = context;
            for (int index = 0; index < conditions.Count; ++index)
            {
                var newTargets = new List<GameObject>();
                // Each condition sees only the targets the previous one kept, through the context
                // built from them, while the first sees the caller's context.
                yield return conditions[index].Check(newContext, newTargets);

                newContext = new CATContext(newContext, newTargets);

                // Only the last condition's output survives, so with conditions A then B the
                // result is what B kept out of A's targets.
                targets = newTargets;
            }

            dfrd.Callback(targets);
        }

        /// <summary>
        /// Checks if the effect group has valid targets.
        /// </summary>
        /// <param name="context">context to collect targets in</param>
        /// <returns>true if valid targets exist, otherwise false</returns>
        public Deferred HasTargets(CATContext context)
        {
            // When no target is required the answer is true without collecting targets or checking
            // range.
            if (!requiresTarget.GetValue(context))
            {
                return Deferred.Succeed(true);
            }
            return CollectTargets(context)
                .AddCallback((object res, object[] p) =>
                {
                    // An empty list after the range filter means the group has no valid targets.
                    return ((res as List<GameObject>).Count > 0);
                });
        }

        protected override IEnumerator DoAction(CATContext context)
        {
            var dfrd = CollectTargets(context);
            // Targets are collected on every run, so conditions and range reflect the moment the
            // action fires.
            yield return dfrd;

            var targets = dfrd.result as List<GameObject>;

            CATContext newContext = new CATContext(context, targets);

            switch (durationType)
            {
                case EffectGroupDurationType.Duration:
                    {
                        // DoAction does not wait here: it returns right after starting aeg.Run,
                        // and the callback destroys this object once that run completes.
                        var aeggo = new GameObject("AppliedEffectGroup " + name, new System.Type[] { typeof(AppliedEffectGroup) });
                        var aeg = aeggo.GetComponent<AppliedEffectGroup>();
                        // The duration is read in the new context, so a value that depends on
                        // targets sees the collected ones.
                        aeg.duration = duration.GetValue(newContext);

                        var actions = Actions;
                        for (int index = 0; index < actions.Count; ++index)
                        {
                            // Instantiate clones each action under the new object, so the children
                            // of this group are not the ones that run and stay available for the
                            // next run.
                            Instantiate(actions[index], aeggo.transform);
                        }

                        actions = StopActions;
                        for (int index = 0; index < actions.Count; ++index)
                        {
                            Instantiate(actions[index], aeggo.transform);
                        }

                        aeg.Run(newContext)
                            .AddCallback((object res, object[] p) =>
                            {
                                Destroy(aeggo);
                                return res;
                            });

                        break;
                    }
                case EffectGroupDurationType.Permanent:
                    {
                        var aeggo = new GameObject("AppliedEffectGroup " + name, new System.Type[] { typeof(AppliedEffectGroup) });
                        var aeg = aeggo.GetComponent<AppliedEffectGroup>();
                        // Permanent differs from Duration only in passing a duration of zero to
                        // the applied group; how zero is treated is up to AppliedEffectGroup.
                        aeg.duration = 0;

                        var actions = Actions;
                        for (int index = 0; index < actions.Count; ++index)
                        {
                            Instantiate(actions[index], aeggo.transform);
                        }

                        actions = StopActions;
                        for (int index = 0; index < actions.Count; ++index)
                        {
                            Instantiate(actions[index], aeggo.transform);
                        }

                        aeg.Run(newContext)
                            .AddCallback((object res, object[] p) =>
                            {
                                Destroy(aeggo);
                                return res;
                            });
                        break;
                    }
                case EffectGroupDurationType.Instant:
                    {
                        // The main actions are waited on before the stop actions start. The stop
                        // actions' result is not yielded, so DoAction ends without waiting for
                        // them.
                        yield return RunActions(Actions, newContext);

                        RunActions(StopActions, newContext);

                        break;
                    }
            }
        }

        /// <summary>
        /// Validate the script and resolve any issues that validate can.
        /// </summary>
        /// <returns>human readable string of issues.</returns>
        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("duration"));

            // A missing parent gives the same error as a parent without ReleaseStage.
            // CollectTargets also needs an Ability somewhere above for its range check.
            if (transform.parent == null ||
                transform.parent.GetComponent<ReleaseStage>() == null)
            {
                results.Add(ValidationResult.Error(this, string.Empty, "Must have a ReleaseStage as a parent."));
            }

            // Only non-stop actions count, so a group holding just stop actions still gets this
            // warning.
            if (Actions.Count == 0)
            {
                results.Add(ValidationResult.Warning(this, string.Empty, "Without actions, this effect group will not function."));
            }

            return results;
        }

    }

}
