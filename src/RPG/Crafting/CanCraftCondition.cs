/*
 * Checks crafter and recipe pairs and turns the count of passing checks into one result. For every
 * crafter with an InventoryManager and every recipe target with a CraftingRecipe, it starts one
 * CanCraft check. The deferred results are gathered and counted, then EvaluationUtilities.Evaluate
 * decides from the requirement, the passes and the total.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Crafting
{
    [CATegory("Condition/RPG/Crafting", 0, 0)]
    [CATDescription("Checks if a recipe can be crafted by a crafter.", new string[] {
        "crafter: The crafter to check.",
        "recipe: The recipe to check.",
        "evaluationRequirement: How many checks must pass to succeed."})]
    public class CanCraftCondition : CATCondition
    {
        [Tooltip("The crafter to check.")]
        public CATarget crafter;
        [Tooltip("The recipe to check.")]
        public CATarget recipe;
        [Tooltip("How many checks must pass to succeed.")]
        private EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            List<Deferred> dlist = new List<Deferred>();
            crafter.WithTargets(context, obj =>
            {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr == null)
                {
                    return;
                }

                // Recipe targets are resolved again for each crafter, so 2 crafters and 3 recipes
                // start 6 checks.
                recipe.WithTargets(context, robj =>
                {
                    CraftingRecipe recipe = robj.GetComponent<CraftingRecipe>();
                    if (recipe == null)
                    {
                        return;
                    }

                    dlist.Add(recipe.CanCraft(context, mgr));
                });
            });

            return Deferred.GatherResults(dlist).AddCallback((res, p) =>
            {
                // Each gathered result is cast to bool; with 6 checks of which 2 return true,
                // Evaluate gets passes 2 and count 6. If no pair qualifies, the list is empty and
                // Evaluate gets 0 of 0.
                List<object> dres = res as List<object>;
                int passes = 0;
                for(int i = 0; i < dres.Count; i++)
                {
                    if((bool)dres[i])
                    {
                        passes++;
                    }
                }

                return EvaluationUtilities.Evaluate(evaluationRequirement, passes, dres.Count);
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> res = base.Validate();
            res.AddRange(ValidateField("crafter"));
            res.AddRange(ValidateField("recipe"));
            return res;
        }
    }
}
