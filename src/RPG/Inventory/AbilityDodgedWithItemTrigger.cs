using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Abilities;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    /// <summary>
    /// A trigger for when an ability using an item is dodged.
    /// </summary>
    [CATegory("Trigger/RPG/Inventory")]
    [CATDescription("Fires when an ability is dodged that was using this item.",
    "target: The Character who has the item OR the item itself.",
    "itemName: The name of the item to check for (if target is a character).",
    "abilityName: The name of the ability to check for. Leave blank for any ability.")]
    public class AbilityDodgedWithItemTrigger : CATrigger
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
            // A repeat call only replaces the callback. Subscriptions are not duplicated and the
            // targets are not resolved again.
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
                    subscriptions.Add(item.Subscribe("OnAbilityDodged", OnDodged, false));
                }

                InventoryManager imn = obj.GetComponent<InventoryManager>();
                if (imn != null)
                {
                    // Items are matched by name when start is called, so items gained later are
                    // not watched until listening starts again.
                    List<InventoryItem> allItems = imn.GetItemsByName(itemName.GetValue(context));
                    for (int i = 0; i < allItems.Count; i++)
                    {
                        subscriptions.Add(allItems[i].Subscribe("OnAbilityDodged", OnDodged, false));
                    }
                }
            });
            // The cached context is used to read abilityName when events fire, because the event's
            // own context may differ.
            cachedContext = context;

            return result;
        }

        /// <summary>
        /// Called when an ability response fires on the object we're listening to.
        /// </summary>
        /// <param name="evt">The event that fired.</param>
        protected void OnDodged(CATEvent evt)
        {
            string ableName = abilityName.GetValue(cachedContext);

            // Events that carry no Ability in their scope are ignored.
            if (!evt.context.scope.ContainsKey("Ability"))
            {
                return;
            }
            Ability able = evt.context.scope["Ability"].GetGenericValue(cachedContext) as Ability;
            // A blank abilityName accepts any ability. Otherwise the name has to match exactly,
            // case included.
            if (!string.IsNullOrEmpty(ableName) && ableName != able.name)
            {
                return;
            }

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
            // Each subscription is removed so the items stop calling into this trigger once it has
            // stopped.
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
