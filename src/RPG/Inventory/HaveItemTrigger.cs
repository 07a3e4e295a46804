/*
 * Fires when target characters hold an item named itemName, and fires false again once that no
 * longer holds. StartListening caches the context, optionally checks at once, and subscribes to
 * "OnInventoryChanged" on each target holding an InventoryManager, so every change re-runs Check.
 * Check asks each inventory HasItem and collects the matching item objects as fired targets. It
 * then weighs the pass count against the number of inventories with evaluationRequirement.
 * StopListening releases the subscriptions and clears the context.
 */
namespace EldeVia.RPG.Inventory {
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using UnityEngine;

    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when the target Character has an item.",
    new string[] {
        "target: The Character whose inventory to check.",
        "itemName: The name of the item to check for.",
        "evaluationRequirement: The number of checks that must pass for this trigger to fire."
    })]
    public class HaveItemTrigger : CATrigger {
        [Tooltip("The Character whose inventory to check.")]
        public CATarget target;
        [Tooltip("The name of the item to check for.")]
        public StringValue itemName;
        [Tooltip("The number of checks that must pass for this trigger to fire.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        private CATContext cachedContext;
        private List<EventSubscription> subscriptions;

        public override Deferred StartListening( CATContext context, CATrigger.TriggerCallback callback ) {
            if (IsListening) {
                return base.StartListening( context, callback );
            }

            Deferred ret = base.StartListening( context, callback );
            
            // Check resolves target and itemName through cachedContext, so it is set before the
            // start check.
            cachedContext = context;
            subscriptions = new List<EventSubscription>();

            if (checkOnStart) {
                List<GameObject> n = new List<GameObject>();
                // The items found by the start check become the targets of this first fire.
                if (Check( n )) {
                    Fire( true, n );
                }
            }

            target.WithTargets( context, (obj) => {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr == null) {
                    return;
                }

                subscriptions.Add( mgr.Subscribe( "OnInventoryChanged", OnInventoryChanged ) );
            });

            return ret;
        }

        protected void OnInventoryChanged( CATEvent evt ) {
            List<GameObject> tmp = new List<GameObject>();
            // Only changes fire, and Check runs once per event because the else branch
            // short-circuits when triggered is false.
            if (!triggered && Check( tmp )) {
                Fire( true, tmp );
            } else if (triggered && !Check( tmp )) {
                Fire( false, tmp );
            }
        }

        public override void StopListening() {
            if (!IsListening) {
                return;
            }

            for (int i = 0, c = subscriptions.Count; i < c; i++) {
                subscriptions[i].Unsubscribe();
            }

            // Cleanup
            cachedContext = null;
            subscriptions = null;

            base.StopListening();
        }

        protected bool Check( List<GameObject> newTargets ) {
            int success = 0;
            int count = 0;
            target.WithTargets( cachedContext, (obj) => {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr == null) {
                    return;
                }
                // Only targets with an inventory count toward the total that evaluationRequirement
                // is measured against.
                count++;
                if (mgr.HasItem( itemName.GetValue( cachedContext ) )) {
                    success++;
                    // The item object of each passing inventory becomes a fired target.
                    newTargets.Add( mgr.GetItemByName( itemName.GetValue( cachedContext ) ).gameObject );
                }
            } );
            
            // For example, 4 inventories with 1 holding the item go to Evaluate as 1 success of 4.
            return EvaluationUtilities.Evaluate( evaluationRequirement, success, count );
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            result.AddRange( ValidateField( "target" ) );
            result.AddRange( ValidateField( "itemName" ) );
            return result;
        }
    }
}
