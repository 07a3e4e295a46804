/*
 * Pauses or unpauses spawning on every running spawner on or under the target objects, and can
 * later restore each one. DoAction stores each affected spawner and its paused value from before
 * the change in two parallel lists, and keeps the context. Revert replays those stored values by
 * index, calling Pause for true and Unpause for false. Cleanup sets the two lists to null.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Pause or unpause spawning for a spawner.
    /// </summary>
    /// <param name="target">The spawner(s) to pause or unpause.</param>
    /// <param name="pause">Whether to pause or unpause.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Pause or unpause spawning for a spawner.",
        "target: The spawner(s) to pause or unpause.",
        "pause: Whether to pause or unpause."
    )]
    public class PauseSpawnerAction : CATRevertOnStopAction
    {
        [Tooltip("The spawner(s) to pause or unpause.")]
        public CATarget target;
        [Tooltip("Whether to pause or unpause.")]
        public BoolValue pause;

        /// <summary>
        /// Filled in the same order as originalValues, so one index refers to the same spawner in
        /// both lists.
        /// </summary>
        private List<SpawnerBehavior> spawners;
        private List<bool> originalValues;
        /// <summary>
        /// Kept because Revert has no context parameter of its own.
        /// </summary>
        private CATContext cachedContext;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            spawners = new List<SpawnerBehavior>();
            originalValues = new List<bool>();
            cachedContext = context;

            target.WithTargets(context, (obj) =>
            {
                // Pause or unpause spawners if any exist.
                SpawnerBehavior[] tempSpawners = obj.GetComponentsInChildren<SpawnerBehavior>();
                for (int i = 0; i < tempSpawners.Length; i++)
                {
                    // Spawners that are not running are neither recorded nor changed, so Revert
                    // leaves them alone.
                    if (tempSpawners[i].IsRunning)
                    {
                        spawners.Add(tempSpawners[i]);
                        // Captured before the change so that Revert can restore the earlier state.
                        originalValues.Add(tempSpawners[i].paused.GetValue(context));
                        if (pause.GetValue(context))
                        {
                            tempSpawners[i].Pause(context);
                        }
                        else
                        {
                            tempSpawners[i].Unpause(context);
                        }
                    }
                }
            });
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            spawners = null;
            originalValues = null;
        }

        /// <summary>
        /// Revert the paused values of effected spawners to their original values.
        /// </summary>
        protected override void Revert()
        {
            for (int i = 0; i < spawners.Count; i++)
            {
                // Example: a spawner that was already paused when the action set pause to false is
                // paused again here.
                if (originalValues[i])
                {
                    spawners[i].Pause(cachedContext);
                }
                else
                {
                    spawners[i].Unpause(cachedContext);
                }
            }
        }

        public override List<ValidationResult> Validate()
        {
            // Adds checks for the target and pause fields to whatever the base validation returns.
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("pause"));
            return results;
        }
    }
}
