/*
 * A recipe is an inventory item whose child InventoryItems are its ingredients and whose child
 * CATConditions are extra requirements. CanCraft answers with an already-resolved false while a
 * craft is running or ingredients are short; otherwise it answers with the conditions' verdict.
 * Craft takes the ingredients and starts the DoCraft coroutine, which switches to the OnCrafting
 * state and waits craftDuration. It can also wait for an OnCraftComplete event or stop on an
 * OnCraftFailure event. On success it adds the crafted item and rolls the loot table, then
 * restores the earlier state. OnValidate keeps an OnCrafting child with an InventoryItemState on
 * scene objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.RPG.Inventory;
using EldeVia.RPG.Loot;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Crafting
{
    [CATegory("RPG/Crafting")]
    [CATAllowChildActionTypes(CATActionType.Stop)]
    [CATAllowSubObjects(typeof(InventoryItem), typeof(State), typeof(CATAction), typeof(CATCondition))]
    public class CraftingRecipe : InventoryItem
    {
        /// <summary>
        /// The item to craft.
        /// </summary>
        [Tooltip("The item to craft")]
        public InventoryItemValue craftedItem;

        /// <summary>
        /// The number of items to craft.
        /// </summary>
        [Tooltip("The number of items to craft")]
        public IntegerValue craftCount = new IntegerValue(1);

        /// <summary>
        /// How long crafting takes.
        /// </summary>
        [Tooltip("How long crafting takes.")]
        public FloatValue craftDuration;

        /// <summary>
        /// If true, crafting will not complete until a Complete Craft Action is used.
        /// </summary>
        [Tooltip("If true, crafting will not complete until a Complete Craft Action is used.")]
        public BoolValue waitForComplete;

        /// <summary>
        /// If true, a Fail Craft Action can be used to fail the craft.
        /// </summary>
        [Tooltip("If true, a Fail Craft Action can be used to fail the craft.")]
        public BoolValue allowFailure;

        /// <summary>
        /// The number of conditions that must pass for crafting to succeed,.
        /// </summary>
        [Tooltip("The number of conditions that must pass for crafting to succeed,.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// If true, this recipe will be destroyed after crafting.
        /// </summary>
        [Tooltip("If true, this recipe will be destroyed after crafting.")]
        public BoolValue destroyAfterCraft = new BoolValue(true);


        [Tooltip("An optional lootTable to use for crafted results.")]
        public WeightedLootTableValue lootTable;

        [Tooltip("The minimum number of rolls to make on the loot table.")]
        public IntegerValue minimumLootRolls = new IntegerValue(1);

        [Tooltip("The maximum number of rolls to make on the loot table.")]
        public IntegerValue maximumLootRolls = new IntegerValue(1);

        /// <summary>
        /// Set by Craft and cleared by both the failure and the success path of DoCraft; while it
        /// is set, CanCraft and Craft both turn requests away.
        /// </summary>
        private bool craftInProgress;

        /// <summary>
        /// Each child item's name and count state one requirement; for example, a child named Wood
        /// with count 3 needs three Wood.
        /// </summary>
        public List<InventoryItem> Ingredients
        {
            get
            {
                return FilterChildren<InventoryItem>(null, false);
            }
        }

        /// <summary>
        /// The same ingredients as Ingredients, in the same order, given as their GameObjects.
        /// </summary>
        public List<GameObject> BindableIngredients
        {
            get
            {
                List<InventoryItem> items = Ingredients;
                List<GameObject> objects = new List<GameObject>();
                for (int i = 0; i < items.Count; i++)
                {
                    objects.Add(items[i].gameObject);
                }
                return objects;
            }
        }

        public List<CATCondition> Conditions
        {
            get
            {
                return FilterChildren<CATCondition>(null, false);
            }
        }

        /// <summary>
        /// Compares each ingredient's count with the manager's count for that name; for example,
        /// needing 3 while holding 2 returns false. An empty ingredient list returns true.
        /// </summary>
        public bool HasIngredients(InventoryManager manager)
        {
            var ingredients = Ingredients;
            for (int i = 0; i < ingredients.Count; i++)
            {
                int count = manager.GetItemCount(ingredients[i].name);
                if (count < ingredients[i].count)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts every stack in the list with a matching name toward one ingredient; for example,
        /// stacks of 2 and 3 cover an ingredient count of 4. Empty entries are skipped. An empty
        /// ingredient list always passes.
        /// </summary>
        public bool HasIngredients(List<InventoryItem> items)
        {
            var ingredients = Ingredients;
            for (int i = 0; i < ingredients.Count; i++)
            {
                int stillNeeded = ingredients[i].count;
                for (int j = 0; j < items.Count; j++)
                {
                    if (items[j] != null && items[j].name == ingredients[i].name)
                    {
                        stillNeeded -= items[j].count;
                    }

                    // Stops scanning stacks for this ingredient as soon as enough has been found.
                    if (stillNeeded <= 0)
                    {
                        break;
                    }
                }

                if (stillNeeded > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests run cheapest first: the in-progress flag, then ingredient counts, then the child
        /// conditions under evaluationRequirement.
        /// </summary>
        public Deferred CanCraft(CATContext context, InventoryManager manager)
        {
            if (craftInProgress)
            {
                return Deferred.Succeed(false);
            }

            if (!HasIngredients(manager))
            {
                return Deferred.Succeed(false);
            }

            List<CATCondition> conditions = Conditions;
            return CheckConditions(conditions, context, new List<GameObject>(), evaluationRequirement);
        }

        public Deferred Craft(CATContext context, InventoryManager manager)
        {
            // Refuses both by flag and by current state name, and returns before any inventory is
            // touched.
            if (craftInProgress || (CurrentState != null && CurrentState.name == "OnCrafting"))
            {
                return Deferred.Succeed(false);
            }
            craftInProgress = true;

            var ingredients = Ingredients;
            for (int i = 0; i < ingredients.Count; i++)
            {
                // Ingredients are taken before any waiting, and the failure path does not add them
                // back.
                manager.RemoveItem(ingredients[i].name, ingredients[i].count);
            }

            Deferred dfrd = new Deferred();

            StartCoroutine(DoCraft(context, manager, dfrd));
            // The returned deferred resolves true after the item and loot are granted, or false
            // when the craft fails.
            return dfrd;
        }

        private IEnumerator DoCraft(CATContext context, InventoryManager manager, Deferred dfrd)
        {
            // prevState is the state restored at the end of a craft.
            State prevState = CurrentState;
            // Already crafting by state; Craft turns this case away before it removes anything or
            // sets craftInProgress, so nothing is restored here.
            if (prevState.name == "OnCrafting")
            {
                dfrd.Callback(false);
                yield break;
            }
            // A craft started from OnUse returns to OnEquip afterwards rather than to OnUse.
            if (prevState.name == "OnUse")
            {
                prevState = GetStateByName("OnEquip");
            }

            Deferred failed = new Deferred();
            EventSubscription failSub = null;
            // Without allowFailure nothing ever resolves failed, so the failure branch below
            // cannot run.
            if (allowFailure.GetValue(context))
            {
                failSub = Subscribe("OnCraftFailure", delegate (CATEvent c)
                {
                    failed.Callback(true);
                }, false);
            }

            ChangeState("OnCrafting", context);
            // A failure event during this wait still resolves failed, and the check further on
            // picks it up.
            yield return new WaitForSeconds(craftDuration.GetValue(context));
            if (waitForComplete.GetValue(context))
            {
                Deferred complete = new Deferred();
                Subscribe("OnCraftComplete", delegate (CATEvent c)
                {
                    complete.Callback(c);
                }, true);
                // A failure ends the wait too.
                failed.AddCallback(delegate (object res, object[] p)
                {
                    if (!complete.called)
                    {
                        complete.Callback(res);
                    }
                    return res;
                });
                yield return complete;
            }

            if (failSub != null)
            {
                // Unsubscribing once the waits are over stops later failure events from touching
                // this craft.
                failSub.Unsubscribe();
            }

            // On failure the flag is cleared and the state restored, but no item or loot is
            // granted.
            if (failed.called)
            {
                craftInProgress = false;
                ChangeState(prevState, context);
                dfrd.Callback(false);
                yield break;
            }

            var cr = craftedItem.GetValue(context);
            if (cr != null)
            {
                InventoryItem newItem = Instantiate(cr);
                newItem.prefab = cr;
                newItem.name = cr.name;
                newItem.bundledItem = cr.bundledItem;
                // Later values such as craftCount and destroyAfterCraft are read in a context
                // built around the new item.
                context = new CATContext(context, newItem.gameObject);
                newItem.count = craftCount.GetValue(context);
                yield return manager.AddItem(newItem, null, false, craftCount.GetValue(context));
                if (destroyAfterCraft.GetValue(context))
                {
                    // Removes one of this recipe by its own name from the crafter's inventory;
                    // this only happens when a crafted item was set.
                    manager.RemoveItem(name, 1);
                }
            }

            // When an item was crafted, the loot table and roll counts are read in the new item's
            // context.
            var loot = lootTable.GetValue(context);
            if (loot != null)
            {
                var minr = minimumLootRolls.GetValue(context);
                var maxr = maximumLootRolls.GetValue(context);

                if (maxr > 0)
                {
                    // The integer Random.Range excludes its upper bound, so the +1 makes maxr
                    // possible; for example, min 1 and max 3 give 1, 2 or 3 rolls.
                    int rolls = Random.Range(minr, maxr + 1);

                    Deferred ldfrd = loot.RollLoot(context, rolls);
                    yield return ldfrd;
                    List<LootTableItem> loots = ldfrd.result as List<LootTableItem>;
                    for(int i = 0; i < loots.Count; i++)
                    {
                        // Each rolled item is granted in turn, and the loop waits on each grant.
                        yield return loots[i].Grant(context);
                    }

                }
            }

            // On success the flag is cleared before the state is restored and the deferred
            // resolves true.
            craftInProgress = false;
            ChangeState(prevState, context);
            dfrd.Callback(true);
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            // Objects outside a scene get no children added here.
            if (gameObject.scene.name == null)
            {
                return;
            }

            Transform oc = null;
            oc = transform.Find("OnCrafting");

            // Adds the OnCrafting state that DoCraft switches to, or adds the missing
            // InventoryItemState to an existing child of that name.
            if (oc == null)
            {
                var ocGO = new GameObject("OnCrafting", typeof(InventoryItemState));
                ocGO.transform.parent = transform;
            }
            else if (oc.GetComponent<InventoryItemState>() == null)
            {
                oc.gameObject.AddComponent<InventoryItemState>();
            }
        }
    }
}
