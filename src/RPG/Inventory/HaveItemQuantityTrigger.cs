/*
 * Fires when the number of an item in a character's inventory meets a comparison, and fires false
 * again when it stops doing so. StartListening caches the context, optionally runs a start check,
 * and subscribes to "OnInventoryChanged" on each target holding an InventoryManager. Every change
 * then re-runs Check. Check counts the named item per inventory, or all items when itemName is
 * blank, and compares that number with count and range using comparison. It then reduces the
 * passes with evaluationRequirement. Check resolves all its values through the cached context.
 */
namespace EldeVia.RPG.Inventory {
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using UnityEngine;

    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when the target Character has a specific count of an item.",
    new string[] {
        "target: The Character whose inventory to check.",
        "itemName: The name of the item to check for.",
        "count: The count to compare against.",
        "comparison: The method of comparision.",
        "range: If using a ranged comparison, use this range.",
        "evaluationRequirement: The number of checks that must pass for this trigger to fire."
    })]
    public class HaveItemQuantityTrigger : CATrigger {
        [Tooltip("The Character whose inventory to check.")]
        public CATarget target;
        [Tooltip("The name of the item to check for.")]
        public StringValue itemName;
        [Tooltip("The count to compare against.")]
        public IntegerValue count;
        [Tooltip("The method of comparision.")]
        public ComparisonType comparison;
        [Tooltip("If using a ranged comparison, use this range.")]
        public IntegerValue range;
        [Tooltip("The number of checks that must pass for this trigger to fire.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        private CATContext cachedContext;
        private List<EventSubscription> subscriptions;

        public override Deferred StartListening( CATContext context, CATrigger.TriggerCallback callback ) {
            if (IsListening) {
                return base.StartListening( context, callback );
            }

            Deferred ret = base.StartListening( context, callback );
            
            // Check reads cachedContext, so it has to be set before the start check below.
            cachedContext = context;
            subscriptions = new List<EventSubscription>();

            newTargets = new List<GameObject>();
            if (checkOnStart) {
                List<GameObject> n = new List<GameObject>();
                // The result of this start check is sent to Fire through the list that Check fills.
                if (Check( newTargets )) {
                    Fire( true, newTargets );
                }
            }

            // Inventories are found once, at start; a character that only gains an
            // InventoryManager later is not watched.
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
            // Check fills this list with the objects that passed, and they become the fired
            // targets.
            List<GameObject> tmp = new List<GameObject>();
            // Check runs once per change: when triggered is false the else branch short-circuits
            // on triggered, and when it is true the first branch stops before calling Check.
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
            int cnt = 0;
            target.WithTargets( cachedContext, (obj) => {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr == null) {
                    return;
                }
                // cnt counts only targets with an inventory, so targets without one do not count
                // against the requirement.
                cnt++;

                string n = itemName.GetValue( cachedContext );
                int c = 0;
                GameObject item = null;
                // With a name, the count comes from GetItemCount, and the fired target is that
                // item's object when one is found.
                if (!string.IsNullOrEmpty( n )) {
                    c = mgr.GetItemCount( n );
                    InventoryItem i = mgr.GetItemByName( itemName.GetValue( cachedContext ) );
                    if (i != null) {
                        item = i.gameObject; 
                    }
                } else {
                    // With a blank name the stack counts are summed, e.g. stacks of 3 and 5 give
                    // 8, and the character itself is the fired target.
                    List<InventoryItem> items = mgr.Items;
                    for (int i = 0, l = items.Count; i < l; i++) {
                        c += items[i].count;
                    }
                    item = obj;
                }

                if (ComparisonUtilities.Compare( comparison, c, count.GetValue( cachedContext ), range.GetValue( cachedContext ) )) {
                    success++;
                    // A passing inventory without a matching item object still counts as a success
                    // but adds no target.
                    if (item != null) {
                        newTargets.Add( item );
                    }
                }
            } );
            
            // For example, 3 inventories with 2 passing go to Evaluate as 2 successes of 3.
            return EvaluationUtilities.Evaluate( evaluationRequirement, success, cnt );
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            result.AddRange( ValidateField( "target" ) );
            result.AddRange( ValidateField( "itemName" ) );
            result.AddRange( ValidateField( "count" ) );
            result.AddRange( ValidateField( "range" ) );
            return result;
        }
    }
}
