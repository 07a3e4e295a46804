/*
 * Fires each time an item is used, by watching either the item itself or a character's inventory.
 * StartListening subscribes OnUse to "OnUse" on each target's InventoryItem and InventoryManager
 * and keeps the subscriptions for StopListening. It also caches the context so itemName can be
 * read when an event arrives. OnUse compares itemName with the name of the event's GameObject and
 * fires true with that object. It never fires false.
 */
namespace EldeVia.RPG.Inventory {
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using UnityEngine;

    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when an item is used.",
    new string[] {
        "target: The Character who might use the item OR the item itself.",
        "itemName: The name of the item to check for  (if target is a character).",
    })]
    public class UseItemTrigger : CATrigger {
        [Tooltip("The Character who might use the item OR the item itself.")]
        public CATarget target;
        [Tooltip("The name of the item to check for  (if target is a character).")]
        public StringValue itemName;

        private List<EventSubscription> subscriptions;
        private CATContext cachedContext;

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
            // Both checks run per object, so an object with both components is subscribed twice.
            target.WithTargets( context, (obj) => {
                InventoryItem item = obj.GetComponent<InventoryItem>();
                if (item != null) {
                    subscriptions.Add( item.Subscribe( "OnUse", OnUse ) );
                }

                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr != null) {
                    subscriptions.Add( mgr.Subscribe( "OnUse", OnUse ) );
                }
            } );

            cachedContext = context;

            return ret;
        }

        protected void OnUse( CATEvent evt ) {
            string name = itemName.GetValue( cachedContext );
            // A blank itemName accepts every use; with "Sword" set, using an object named "Potion"
            // returns without firing.
            if (!string.IsNullOrEmpty( name ) && name != (evt.data as GameObject).name) {
                return;
            }
            List<GameObject> list = new List<GameObject>();
            // The used object, taken from the event data, is the single fired target.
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
            subscriptions = null;
            cachedContext = null;

            base.StopListening();
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("itemName"));
            return result;
        }
    }
}
