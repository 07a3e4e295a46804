/*
 * Raises "OnCraftFailure" on every recipe target that has a CraftingRecipe component, passing the
 * recipe's game object as the event argument. Targets without the component are skipped. Validate
 * adds the recipe field's checks to the base results.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Crafting
{
    [CATegory("Action/RPG/Crafting", 0, 0)]
    [CATDescription("Cause a craft to fail.", new string[] { 
        "recipe: The recipe to fail." })]
    public class FailCraftAction : CATInstantAction
    {
        [Tooltip("The recipe to fail.")]
        public CATarget recipe;

        protected override void DoAction(CATContext context)
        {
            recipe.WithTargets(context, rec =>
            {
                CraftingRecipe recipe = rec.GetComponent<CraftingRecipe>();
                if (recipe == null)
                {
                    return;
                }

                recipe.FireEvent("OnCraftFailure", rec);
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> res = base.Validate();
            res.AddRange(ValidateField("recipe"));
            return res;
        }
    }
}
