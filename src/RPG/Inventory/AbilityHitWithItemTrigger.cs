using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Abilities;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    /// <summary>
    /// A trigger for when an ability hit an entity.
    /// </summary>
    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when an item hits another character when used with an ability.",
    "target: The Character who has the item OR the item itself.",
    "itemName: The name of the item to check for (if target is a character).",
    "abilityName: The name of the ability to check for. Leave blank for any ability.")]
    public class AbilityHitWithItemTrigger : CATrigger
    {
        /// <summary>
        /// The item to check.
        /// </summary>
        [Tooltip("The item to check.")]
        public CATarget target;

        /// <summary>
        /// The name of the item to check for  (if target is a character).
        /// </summary>
        [Tooltip("The name of the item to check for  (if target is a character).")]
        public StringValue itemName;

        /// <summary>
        /// The name of the ability to check for. Leave blank for any ability.
        /// </summary>
        [Tooltip("The name of the ability to check for. Leave blank for any ability.")]
        public StringValue abilityName;

        private List<EventSubscription> subscriptions;
        private CATContext cachedContext;
        /// <summary>
        /// The trigger type of this trigger.
        /// </summary>
        public override CATriggerType TriggerType { get { return CATriggerType.FiresOnOnly; } }

        /// <summary>
        /// Starts listening to the condition and fires the callback only when it returns true.
        /// 
        /// Every time it starts listening, the callback is replaced.
        /// </summary>
        /// <param name="context">The runtime context.</param>
        /// <param name="callback">The Callback to use as a passthrough. If this is null, it doesn't call it.</param>
        /// <returns>A Deferred value. true or false depending on if the action should pass it's action on up.</returns>
        public override Deferred StartListening(
            CATContext context,
            TriggerCallback callback)
        {
            // A repeat call only replaces the callback, so subscriptions are created just once per
            // listening period.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred result = base.StartListening(context, callback);
            subscriptions = new List<EventSubscription>();
            target.WithTargets(context, (obj) =>
            {
                InventoryItem item = obj.GetComponent<InventoryItem>();
                if (item != null)
                {
                    subscriptions.Add(item.Subscribe("OnAbilityHit", OnHit, false));
                }

                InventoryManager imn = obj.GetComponent<InventoryManager>();
                if (imn != null)
                {
                    // The name lookup happens only here, so items added to the inventory later are
                    // not watched until listening restarts.
                    List<InventoryItem> allItems = imn.GetItemsByName(itemName.GetValue(context));
                    for (int i = 0; i < allItems.Count; i++)
                    {
                        subscriptions.Add(allItems[i].Subscribe("OnAbilityHit", OnHit, false));
                    }
                }
            });
            // This cached context is used when hits arrive, to read abilityName.
            cachedContext = context;

            return result;
        }

        /// <summary>
        /// Called when an ability response fires on the object we're listening to.
        /// </summary>
        /// <param name="evt">The event that fired.</param>
        protected void OnHit(CATEvent evt)
        {
            string ableName = abilityName.GetValue(cachedContext);

            // Hit events without an Ability in scope never fire the trigger.
            if (!evt.context.scope.ContainsKey("Ability"))
            {
                return;
            }
            Ability able = evt.context.scope["Ability"].GetGenericValue(cachedContext) as Ability;
            // An empty abilityName matches every ability. Otherwise only an exact name match
            // fires.
            if (!string.IsNullOrEmpty(ableName) && ableName != able.name)
            {
                return;
            }

            // The event's targets are forwarded, so listeners receive whatever the hit event
            // reported.
            Fire(true, evt.context.targets);
        }

        /// <summary>
        /// Stops listening to the condition that fires the callback. It also stops listening to it's various watched components.
        /// </summary>
        public override void StopListening()
        {
            if (!IsListening)
            {
                // We must not be listening to called StopListening
                return;
            }
            // Unsubscribing here keeps item events from reaching a trigger that has stopped.
            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }
            subscriptions = null;
            cachedContext = null;
            base.StopListening();
        }

        /// <summary>
        /// Validates all the values of the Functions
        /// </summary>
        /// <returns>A list of validation results.</returns>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("itemName"));
            results.AddRange(ValidateField("abilityName"));

            return results;
        }
    }
}
