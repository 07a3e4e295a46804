/*
 * Checks, for each target character with an InventoryManager, whether each item target carrying an
 * InventoryItem can be used on it, then judges the pass count with the evaluation requirement.
 * Every pair's CanUse check is started up front, and the deferred answers are gathered and counted
 * in one callback.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Inventory
{
    [CATegory("Condition/RPG/Inventory")]
    [CATDescription( "True if the item can be used on the target.", "target: the character to target the item on.",
        "item: the item to use.", "evaluationRequirement: how many matches are required.")]
    public class CanUseItemCondition : CATCondition
    {
        [Tooltip("the character to target the item on.")]
        public CATarget target;
        [Tooltip("the item to use.")]
        public CATarget item;
        [Tooltip("how many matches are required.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // Collects one deferred per character and item pair, so two characters and three items
            // give up to six checks.
            List<Deferred> dfrds = new List<Deferred>();
            target.WithTargets(context, obj =>
            {
                var im = obj.GetComponent<InventoryManager>();
                if (im == null) return;
                // The use check gets a context whose target list holds just this character, so
                // CanUse sees that character as its target.
                var newContext = new CATContext(context, new List<GameObject>(new[] { obj }));
                item.WithTargets(context, iobj =>
                {
                    var iitem = iobj.GetComponent<InventoryItem>();
                    if (iitem == null) return;
                    dfrds.Add(iitem.CanUse(newContext));
                });
            });
            // When no pair is found, for example because no target has an InventoryManager, the
            // result is false without consulting the requirement.
            if (dfrds.Count == 0) return Deferred.Succeed(false);
            return Deferred.GatherResults(dfrds).AddCallback((result, args) =>
            {
                // GatherResults yields one boolean per pair, in the order the pairs were added; 2
                // true out of 6 gives Evaluate(requirement, 2, 6).
                var list = result as List<object>;
                var success = 0;
                for (var i = 0; i < list.Count; i++)
                    if ((bool)list[i])
                        success++;

                return EvaluationUtilities.Evaluate(evaluationRequirement, success, list.Count);
            });
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("item"));
            return results;
        }
    }
}
