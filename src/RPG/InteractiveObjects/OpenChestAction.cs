using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Open, close, or toggle the state of a Chest.
    /// </summary>
    /// <param name="target">The Chest to manipulate.</params>
    /// <param name="chestAction">Whether to open, close, or toggle the state.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Open, close, or toggle the state of a Chest.",
        "target: The Chest to manipulate.",
        "chestAction: Whether to open, close, or toggle the state."
    )]
    public class OpenChestAction : CATYieldAction
    {
        [Tooltip("The Chest to manipulate.")]
        public CATarget target;
        [Tooltip("Whether to open, close, or toggle the state.")]
        public ChestActionType chestAction;

        /// <summary>
        /// Try to call the given function on all chests in the target.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        /// <param name="call">The function to call on the gathered chests.<param>
        private List<Deferred> CallOnChests(CATContext context, Func<ChestBehavior, Deferred> call)
        {
            // One deferred is collected per running chest on each target or in its children.
            // Chests that are not running are not touched.
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, (obj) =>
            {
                ChestBehavior[] chests = obj.GetComponentsInChildren<ChestBehavior>();
                for (int i = 0; i < chests.Length; i++)
                {
                    if (chests[i].IsRunning)
                    {
                        dlist.Add(call(chests[i]));
                    }
                }
            });
            return dlist;
        }

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override IEnumerator DoAction(CATContext context)
        {
            // Yielding the gathered deferreds keeps this action from completing until the chest
            // operations it started have been gathered.
            yield return Deferred.GatherResults(CallOnChests(context, (chest) =>
            {
                // The same chestAction applies to every collected chest.
                switch (chestAction)
                {
                    case ChestActionType.Close:
                        return chest.Close(context);
                    case ChestActionType.Open:
                        return chest.Open(context);
                    case ChestActionType.Toggle:
                        return chest.Toggle(context);
                }
                return null;
            }));
        }

        /// <summary>
        /// Only target is validated, because chestAction is a plain enum field.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }
}
