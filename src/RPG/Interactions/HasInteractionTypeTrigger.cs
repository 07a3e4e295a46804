/*
 * Watches one or more target objects and reports whether they carry an interaction of a chosen
 * type, whether or not that interaction could currently be used. StartListening subscribes to each
 * target's InteractionManager "OnInteractionsChanged" event, which the manager raises from
 * AddInteraction and RemoveInteraction. Each such event, and an optional check at start, runs
 * DoCheck. DoCheck counts matching managers and calls Fire only when the evaluated result differs
 * from the base trigger's triggered flag. StopListening must follow a successful StartListening,
 * because it walks the subscription list that StartListening creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// When an entity has a certain condition, returns true or false.
    /// </summary>
    [CATegory("Trigger/RPG/Interaction")]
    [CATDescription("Fires when the target has a specific interaction type. Doesn't check for availability.", new[]
    {
        "target: The GameObject with an Interaction Manager to check.",
        "interactionType: The type of Interaction to check.",
        "evaluationRequirement: In the case of multiple targets, the number that must have the interaction for this to pass."
    })]
    public class HasInteractionTypeTrigger : CATrigger
    {
        #region Public Variables

        /// <summary>
        /// The GameObject with an Interaction Manager to check.
        /// </summary>
        [Tooltip("The GameObject with an Interaction Manager to check.")]
        public CATarget target;

        /// <summary>
        /// In the case of multiple targets, the number that must have the interaction for this to pass.
        /// </summary>
        [Tooltip("In the case of multiple targets, the number that must have the interaction for this to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        // The InteractionType to look for, resolved against the context on every check.
        [Tooltip("The type of Interaction to check.")]
        public InteractionTypeValue interactionType;

        #endregion

        #region Public Functions

        /// <summary>
        /// Starts listening to the specified events.
        /// </summary>
        /// <param name="context">The context to start listening with.</param>
        /// <param name="callback">The callback to call when the trigger is fired.</param>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A second start only forwards to the base and adds no further subscriptions.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }

            var deferred = base.StartListening(context, callback);

            // Holds the subscriptions so that StopListening can release them.
            subs = new List<EventSubscription>();
            
            if (checkOnStart)
            {
                DoCheck(context);
            }

            // Targets without an InteractionManager get no subscription, so changes on them never
            // cause a re-check.
            target.WithTargets(context, delegate (GameObject obj)
            {
                var mgr = obj.GetComponent<InteractionManager>();

                if (mgr == null)
                {
                    return;
                }

                // Each change re-runs the check with the context captured when listening started.
                subs.Add(mgr.Subscribe("OnInteractionsChanged", delegate(CATEvent evt) {
                    DoCheck(context);
                }));
            });

            return deferred;
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }

            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].Unsubscribe();
            }

            subs = null;
            base.StopListening();
        }

        #endregion

        #region Non-Public Variables

        private List<EventSubscription> subs;

        #endregion

        #region Non-Public Functions

        /// <summary>
        /// Does the state check and fires if needed.
        /// </summary>
        protected void DoCheck(CATContext context)
        {
            // The type is resolved again on every check, so a context-dependent value is read
            // fresh each time.
            var inter = interactionType.GetValue(context);
            int total = 0;
            int match = 0;
            var targets = new List<GameObject>();

            target.WithTargets(context, delegate (GameObject obj)
            {
                var mgr = obj.GetComponent<InteractionManager>();

                if (mgr == null)
                {
                    return;
                }

                // Only targets that have a manager count toward the total; targets without one are
                // left out rather than counted as failing.
                total++;

                // HasInteractionType matches by asset name across the Interactions list and never
                // calls CanInteract, so availability is not considered.
                if (mgr.HasInteractionType(inter))
                {
                    match++;
                    targets.Add(obj);
                }
            });

            // Given 3 targets, 2 with managers and 1 of those holding the type, Evaluate receives
            // match 1 and total 2.
            bool result = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);

            // Comparing with triggered means repeated checks with an unchanged result do not fire
            // again.
            if (result && !triggered)
            {
                Fire(true, targets);
            }
            else if (!result && triggered)
            {
                // The false fire passes the matching targets, which may be an empty list.
                Fire(false, targets);
            }
        }

        /// <summary>
        ///  Validates this component.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            var ret = base.Validate();

            ret.AddRange(ValidateField("target"));
            ret.AddRange(ValidateField("interactionType"));

            return ret;
        }
        #endregion
    }
}
