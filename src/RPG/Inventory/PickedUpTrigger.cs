/*
 * Fires each time a watched placed item reports "OnPickedUp". StartListening subscribes to that
 * event on every target holding a PlacedItem and keeps the subscriptions for StopListening to
 * release. OnPickedUp fires true with the event data as the single target. As a FiresOnOnly
 * trigger it never fires false.
 */
namespace EldeVia.RPG.Inventory {
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using UnityEngine;

    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when an item is picked up.",
    new string[] {
        "target: The pickup item to watch.",
        "evaluationRequirement: How many items must be picked up in order to trigger."
    })]
    public class PickedUpTrigger : CATrigger {
        [Tooltip("The pickup item to watch.")]
        public CATarget target;
        [Tooltip("How many items must be picked up in order to trigger.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        private List<EventSubscription> subscriptions;

        public override CATriggerType TriggerType {
            get { return CATriggerType.FiresOnOnly; }
        }

        public override Deferred StartListening( CATContext context, CATrigger.TriggerCallback callback ) {
            if (IsListening) {
                return base.StartListening( context, callback );
            }

            Deferred ret = base.StartListening( context, callback );

            // Start listening
            subscriptions = new List<EventSubscription>();
            target.WithTargets( context, (obj) => {
                PlacedItem placedItem = obj.GetComponent<PlacedItem>();
                // Targets without a PlacedItem are skipped and never fire.
                if (placedItem == null) {
                    return;
                }

                subscriptions.Add( placedItem.Subscribe( "OnPickedUp", OnPickedUp ) );
            } );

            return ret;
        }

        // Each pickup fires on its own, with no count kept between events.
        protected void OnPickedUp( CATEvent evt ) {
            List<GameObject> list = new List<GameObject>();
            // The data is cast with as, so data that is not a GameObject puts a null entry in the
            // list.
            list.Add( evt.data as GameObject );
            Fire( true, list );
        }

        public override void StopListening() {
            if (!IsListening) {
                return;
            }

            // Stop listening
            for (int i = 0, c = subscriptions.Count; i < c; i++) {
                subscriptions[i].Unsubscribe();
            }
            // Clearing the list lets a later start subscribe afresh.
            subscriptions = null;

            base.StopListening();
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            result.AddRange( ValidateField( "target" ) );
            return result;
        }
    }
}
