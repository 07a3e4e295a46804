/*
 * Finds a crafting recipe among a crafter's inventory items whose ingredients match a list of game
 * objects, and stores it in a value reference. The ingredient objects are converted to their
 * InventoryItem components once. Then every CraftingRecipe in each crafter's inventory is tested
 * with HasIngredients.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Crafting
{
    [CATegory("Action/RPG/Crafting", 0, 0)]
    [CATDescription("Find a recipe on a crafter from a list of ingredients.", new string[] {
        "crafter: The crafter to use.",
        "ingredients: The list of ingredients.",
        "storeIn: Value to store the recipe in."})]
    public class GetRecipeFromIngredientsAction : CATInstantAction
    {
        [Tooltip("The crafter to use.")]
        public CATarget crafter;
        [Tooltip("The list of ingredients.")]
        public GameObjectListValue ingredients;
        [Tooltip("Value to store the recipe in.")]
        public ValueReference storeIn;

        protected override void DoAction(CATContext context)
        {
            List<UnityEngine.GameObject> newitems = ingredients.GetValue(context);
            // One entry per ingredient object, in the same order; the list is built before the
            // crafter loop so every crafter is tested against the same list.
            List<InventoryItem> ing = new List<InventoryItem>();
            for(int i = 0; i < newitems.Count; i++)
            {
                ing.Add(newitems[i].GetComponent<InventoryItem>());
            }

            crafter.WithTargets(context, obj =>
            {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr == null)
                {
                    return;
                }

                List<InventoryItem> items = mgr.Items;
                // Each matching recipe is written to storeIn, so when several match, the last one
                // in inventory order (and crafter order) is the value left; when none match,
                // storeIn is not set.
                for (int i = 0; i < items.Count; i++)
                {
                    // Items that are not CraftingRecipe instances are skipped.
                    CraftingRecipe recipe = items[i] as CraftingRecipe;
                    if(recipe == null)
                    {
                        continue;
                    }

                    if(recipe.HasIngredients(ing))
                    {
                        storeIn.SetValue(context, recipe);
                    }
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> res = base.Validate();
            res.AddRange(ValidateField("crafter"));
            res.AddRange(ValidateField("ingredients"));
            res.AddRange(ValidateField("storeIn"));
            return res;
        }
    }
}
