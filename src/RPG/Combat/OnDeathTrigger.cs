/*
 * Turns "OnDeath" events from a target's CombatManager into firings of this trigger.
 * StartListening resolves the targets once, subscribes to each manager it finds and keeps those
 * subscriptions in subs. StopListening unsubscribes them and drops the list before the base stops
 * listening. Every event fires with true and the event's source as the single new target.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    [CATegory("Trigger/RPG/Combat", 0, 0)]
    [CATDescription("Fires when the target dies.", new string[] { 
        "target: The target to check." })]
    public class OnDeathTrigger : CATrigger
    {
        [Tooltip("The target to check.")]
        public CATarget target;

        // Holds the subscriptions of the current listening session; it is null until the first
        // start and again after each stop.
        private List<EventSubscription> subs;

        public override CATriggerType TriggerType
        {
            get
            {
                return CATriggerType.FiresOnOnly;
            }
        }

        public override Deferred StartListening(CATContext context, CATrigger.TriggerCallback callback)
        {
            // A second start while already listening goes only to the base, so no duplicate
            // subscriptions are added on top of the first set.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }

            Deferred res = base.StartListening(context, callback);
            subs = new List<EventSubscription>();
            target.WithTargets(context, obj =>
            {
                // Null targets are skipped, as are objects without a CombatManager; neither adds a
                // subscription.
                if (obj == null)
                {
                    return;
                }
                CombatManager mgr = obj.GetComponent<CombatManager>();

                if (mgr == null)
                {
                    return;
                }

                subs.Add(mgr.Subscribe("OnDeath", evt =>
                {
                    Fire(true, new List<GameObject>() { evt.source });
                }));
            });
            return res;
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

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> res = base.Validate();
            res.AddRange(ValidateField("target"));
            return res;
        }
    }
}
