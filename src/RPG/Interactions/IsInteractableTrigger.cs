using EldeVia.CAT;
using EldeVia.CAT.Values;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.Interactions
{
    /// <summary>
    /// Fires when the target has any availabile interactions optionally of the specified type.
    /// </summary>
    /// <param name="target">The target to check for interactions.</param>
    /// <param name="interactionType">If set, the target will be checked for available interactions of this type.</param>
    /// <param name="evaluationRequirement">Determines the number of targets that must succeed the check.</param>
    /// <param name="checkFrequency">How often to check for interactions.</param>
    [CATegory("Trigger/RPG/Interaction")]
    [CATDescription(
        "Fires when the target has any availabile interactions optionally of the specified type.",
        "target: The target to check for interactions.",
        "interactionType: If set, the target will be checked for available interactions of this type.",
        "evaluationRequirement: Determines the number of targets that must succeed the check.",
        "checkFrequency: How often to check for interactions."
    )]
    public class IsInteractableTrigger : CATrigger
    {
        [Tooltip("The target to check for interactions.")]
        public CATarget target;
        [Tooltip("If set, the target will be checked for available interactions of this type.")]
        public InteractionTypeValue interactionType;
        [Tooltip("Determines the number of targets that must succeed the check.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        [Tooltip("How often to check for interactions.")]
        public FloatValue checkFrequency = new FloatValue(0.5f);

        /// <summary>
        /// Start observing the selected target.
        /// </summary>
        /// <param name="context">The context to execute the trigger from.<param>
        /// <param name="callback">The function to call when the trigger is fired.<param>
        /// <returns>Deferred opertation</returns>
        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A second call while already listening only registers with the base, so no second
            // check loop is started.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            // checkOnStart gives a result right away instead of after one full checkFrequency
            // interval.
            if (checkOnStart)
            {
                DoCheck(context);
            }
            // The loop ends by itself once IsListening turns false, so stopping needs no handle to
            // this coroutine.
            StartCoroutine(CheckLoop(context));
            return d;
        }

        /// <summary>
        /// Loop for checking in the instance is interactable.
        /// </summary>
        /// <param name="context">The context to execute the trigger from.<param>
        /// <returns>IEnumerator</returns>
        IEnumerator CheckLoop(CATContext context)
        {
            while (IsListening)
            {
                // checkFrequency is read again on every pass, so a changed value applies from the
                // next wait on.
                yield return new WaitForSeconds(checkFrequency.GetValue(context));
                // Listening may have stopped during the wait, and this exit keeps a stopped
                // trigger from running another check or firing.
                if (!IsListening)
                {
                    yield break;
                }
                yield return DoCheck(context);
            }
        }

        /// <summary>
        /// Do the check one time.
        /// </summary>
        /// <param name="context">The context to execute the trigger from.<param>
        protected Deferred DoCheck(CATContext context)
        {
            InteractionType inter = interactionType.GetValue(context);
            // total counts every target that has an InteractionManager, even one whose interaction
            // of the requested type is missing or inactive. Such targets add no deferred, so they
            // count as failures. Example: three managers, one with an inactive interaction and two
            // that can interact, gives count 2 of total 3.
            int total = 0;
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, (obj) =>
            {
                InteractionManager manager = obj.GetComponent<InteractionManager>();
                if (manager != null)
                {
                    // With no type set, a target passes when it has at least one available
                    // interaction of any type.
                    if (inter == null)
                    {
                        dlist.Add(manager.GetAvailableInteractions(context).AddCallback((res, p) =>
                        {
                            List<Interaction> ll = res as List<Interaction>;
                            if (ll.Count > 0)
                            {
                                return true;
                            }
                            return false;
                        }));
                        total++;
                    }
                    else
                    {
                        Interaction i = manager.GetInteractionByType(inter);
                        if (i != null && i.gameObject.activeInHierarchy)
                        {
                            dlist.Add(i.CanInteract(context));
                        }
                        total++;
                    }
                }
            });
            // Each gathered result is cast to bool, so every deferred in dlist has to resolve to a
            // bool.
            return Deferred.GatherResults(dlist).AddCallback((res, p) =>
            {
                int count = 0;
                List<object> ll = res as List<object>;
                for (int i = 0; i < ll.Count; i++)
                {
                    if ((bool)ll[i])
                    {
                        count++;
                    }
                }
                bool interactable = EvaluationUtilities.Evaluate(evaluationRequirement, count, total);
                // The trigger fires only when the outcome differs from triggered, so repeated
                // checks with the same result do not fire again.
                if (interactable && !triggered)
                {
                    Fire(true, new List<GameObject>());
                }
                else if (!interactable && triggered)
                {
                    Fire(false, new List<GameObject>());
                }
                return interactable;
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("interactionType"));
            return results;
        }
    }
}
