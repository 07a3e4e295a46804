/*
 * Polls whether crafters can make recipes and fires the trigger only when the pass/fail verdict
 * changes. StartListening optionally checks once right away, then starts a coroutine that waits
 * checkFrequency seconds between checks until listening stops. Each check pairs every crafter's
 * InventoryManager with every recipe's CraftingRecipe and gathers the CanCraft results. It counts
 * the successes against evaluationRequirement and compares the verdict with the inherited
 * triggered flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.RPG.Inventory;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Crafting
{
    [CATegory("Trigger/RPG/Crafting")]
    [CATDescription("Fires when a recipe can be crafted by a crafter.",
    "crafter: The crafter to check.",
    "recipe: The recipe to check.",
    "checkFrequency: How often to check",
    "evaluationRequirement: How many checks must pass to succeed.")]
    public class CanCraftTrigger : CATrigger
    {
        /// <summary>
        /// The crafter to check.
        /// </summary>
        [Tooltip("The crafter to check.")]
        public CATarget crafter;

        /// <summary>
        /// The recipe to check.
        /// </summary>
        [Tooltip("The recipe to check.")]
        public CATarget recipe;

        /// <summary>
        /// How often to check.
        /// </summary>
        [Tooltip("How often to check.")]
        public FloatValue checkFrequency = new FloatValue(0.5f);

        /// <summary>
        /// How many checks must pass to succeed.
        /// </summary>
        [Tooltip("How many checks must pass to succeed.")]
        EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A repeat call only forwards to the base, so a second check loop is never started.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }

            Deferred d = base.StartListening(context, callback);

            if (checkOnStart)
            {
                DoCheck(context);
            }

            // The loop waits before its first check, so with checkOnStart off the earliest check
            // comes checkFrequency seconds after listening begins.
            StartCoroutine(CheckLoop(context));

            return d;
        }

        private IEnumerator CheckLoop(CATContext context)
        {
            while (IsListening)
            {
                yield return new WaitForSeconds(checkFrequency.GetValue(context));
                // Listening can end during the wait, so this check skips the one extra check that
                // would otherwise run after a stop.
                if (!IsListening)
                {
                    yield break;
                }

                yield return DoCheck(context);
            }
        }


        protected Deferred DoCheck(CATContext context)
        {
            List<Deferred> dlist = new List<Deferred>();
            // Crafters without an InventoryManager and recipes without a CraftingRecipe add no
            // entry, so each result is one crafter-recipe pair; for example, 2 crafters and 3
            // recipes give 6 results.
            crafter.WithTargets(context, delegate (GameObject obj)
            {
                InventoryManager mgr = obj.GetComponent<InventoryManager>();
                if (mgr == null)
                {
                    return;
                }

                recipe.WithTargets(context, delegate (GameObject robj)
                {
                    CraftingRecipe cr = robj.GetComponent<CraftingRecipe>();
                    if (cr == null)
                    {
                        return;
                    }
                    dlist.Add(cr.CanCraft(context, mgr));
                });
            });

            return Deferred.GatherResults(dlist).AddCallback((object res, object[] p) =>
            {
                List<object> results = res as List<object>;
                int successful = 0;

                // Each gathered result is read as a bool; for example, results true, false, true
                // give successful = 2 out of 3.
                for (int i = 0; i < results.Count; i++)
                {
                    if ((bool)results[i])
                    {
                        successful++;
                    }
                }

                bool eval = EvaluationUtilities.Evaluate(evaluationRequirement, successful, results.Count);
                // Only a change fires: repeated passing checks while already triggered fire
                // nothing, and the same holds for repeated failures.
                if (eval && !triggered)
                {
                    Fire(true, new List<GameObject>());
                }
                else if (!eval && triggered)
                {
                    Fire(false, new List<GameObject>());
                }
                return res;
            });
        }


        /// <summary>
        /// Adds field checks for crafter, recipe and checkFrequency to the base validation.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("crafter"));
            results.AddRange(ValidateField("recipe"));
            results.AddRange(ValidateField("checkFrequency"));

            return results;
        }
    }
}
