using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Set the locked state of a Chest.
    /// </summary>
    /// <param name="target">The chest(s) to lock/unlock.</param>
    /// <param name="locked">Whether to lock or unlock.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Set the locked state of a Chest.",
        "target: The chest(s) to lock/unlock.",
        "locked: Whether to lock or unlock."
    )]
    public class LockChestAction : CATRevertOnStopAction
    {
        [Tooltip("The chest(s) to lock/unlock.")]
        public CATarget target;
        [Tooltip("Whether to lock or unlock.")]
        public BoolValue locked;

        /// <summary>
        /// chests and previousValues are parallel lists, so entry i of each belongs to the same
        /// chest.
        /// </summary>
        private List<ChestBehavior> chests;
        private List<bool> previousValues;
        private CATContext cachedContext;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            chests = new List<ChestBehavior>();
            previousValues = new List<bool>();
            // Revert takes no context, so the one from DoAction is kept for it.
            cachedContext = context;

            target.WithTargets(context, (obj) =>
            {
                // Lock/unlock chests if any exist.
                ChestBehavior[] tempChests = obj.GetComponentsInChildren<ChestBehavior>();
                for (int i = 0; i < tempChests.Length; i++)
                {
                    if (tempChests[i].IsRunning)
                    {
                        chests.Add(tempChests[i]);
                        // The old state has to be read before SetLocked, or Revert would restore
                        // the new value.
                        previousValues.Add(tempChests[i].isLocked.GetValue(context));
                        // locked is evaluated again for each chest, always with the action's
                        // context.
                        tempChests[i].SetLocked(context, locked.GetValue(context));
                    }
                }
            });
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            // Dropping the lists releases references to scene components once the action is done.
            chests = null;
            previousValues = null;
            cachedContext = null;
        }

        /// <summary>
        /// Revert the locked values of effected chests to their original values.
        /// </summary>
        protected override void Revert()
        {
            // Only chests that were running when DoAction ran are restored. Chests started later
            // are not changed.
            for (int i = 0; i < chests.Count; i++)
            {
                chests[i].SetLocked(cachedContext, previousValues[i]);
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("locked"));
            return results;
        }
    }
}
