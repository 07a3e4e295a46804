/*
 * Watches inventory items for "OnAbilityMissed" events and fires whenever the missed ability
 * matches abilityName, passing on the event's own targets. StartListening resolves target once. An
 * object holding an InventoryItem is watched directly, and an object holding an InventoryManager
 * has every item matching itemName at that moment watched, so items gained later are not covered.
 * Each subscription is kept in a list that StopListening releases. The start context is cached
 * because OnHit reads abilityName and the ability value through it. As a FiresOnOnly trigger it
 * only ever fires true.
 */
namespace EldeVia.RPG.Inventory {
    using System.Collections.Generic;
    using CAT;
    using CAT.Values;
    using RPG.Abilities;
    using UnityEngine;

    /// <summary>
    /// Fires on the "OnAbilityMissed" event of an item, so it reports misses, never hits or
    /// dodges (AbilityDodgedWithItemTrigger reports those).
    /// </summary>
    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when an item misses another character when used with an ability.",
    new string[] {
        "target: The Character who has the item OR the item itself.",
        "itemName: The name of the item to check for (if target is a character).",
        "abilityName: The name of the ability to check for. Leave blank for any ability."
    })]
    public class AbilityMissedWithItemTrigger : CATrigger {
        [Tooltip("The item to check.")]
        public CATarget target;
        [Tooltip("The name of the item to check for  (if target is a character).")]
        public StringValue itemName;
        [Tooltip("The name of the ability to check for. Leave blank for any ability.")]
        public StringValue abilityName;

        private List<EventSubscription> subscriptions;
        private CATContext cachedContext;

        public override CATriggerType TriggerType {
            get { return CATriggerType.FiresOnOnly; }
        }

        public override Deferred StartListening( CATContext context, CATrigger.TriggerCallback callback ) {
            // A repeat start only reaches the base class, so no second set of subscriptions is
            // added and no item gets OnHit twice from this trigger.
            if (IsListening) {
                return base.StartListening(context, callback);
            }

            Deferred ret = base.StartListening( context, callback );

            // Start listening
            subscriptions = new List<EventSubscription>();
            // Both component checks run on each object, so an object carrying both an
            // InventoryItem and an InventoryManager adds its own subscription plus those of its
            // matching items.
            target.WithTargets(context, (obj) => {
                InventoryItem item = obj.GetComponent<InventoryItem>();
                if (item != null) {
                    subscriptions.Add(item.Subscribe("OnAbilityMissed", OnHit));
                }

                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr != null) {
                    List<InventoryItem> items = mgr.GetItemsByName(itemName.GetValue(context));
                    for (int i = 0, c = items.Count; i < c; i++) {
                        subscriptions.Add(items[i].Subscribe("OnAbilityMissed", OnHit));
                    }
                }
            });

            // OnHit and StopListening depend on this cached context until it is cleared.
            cachedContext = context;
            
            return ret;
        }

        // Handles the "OnAbilityMissed" events subscribed in StartListening.
        protected void OnHit( CATEvent evt ) {
            string name = abilityName.GetValue( cachedContext );
            // Events whose scope lacks an "Ability" entry are ignored rather than fired.
            if (!evt.context.scope.ContainsKey("Ability")) {
                return;
            }
            Ability ability = evt.context.scope["Ability"].GetGenericValue( cachedContext ) as Ability;
            // A blank abilityName matches any ability; with "Fireball" set, a miss by an ability
            // named "Slash" returns here without firing.
            if (!string.IsNullOrEmpty( name ) && name != ability.name) {
                return;
            }
            Fire( true, evt.context.targets );
        }

        public override void StopListening() {
            if (!IsListening) {
                return;
            }

            // Stop listening
            for (int i = 0, c = subscriptions.Count; i < c; i++) {
                subscriptions[i].Unsubscribe();
            }
            // Dropping the list and the context lets a later StartListening build fresh ones.
            subscriptions = null;
            cachedContext = null;

            base.StopListening();
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> result = base.Validate();
            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("itemName"));
            result.AddRange(ValidateField("abilityName"));
            return result;
        }
    }
}
