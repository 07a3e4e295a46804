/*
 * Pauses or unpauses every running moving platform on or under the target objects, and can later
 * put each one back to how it was. DoAction records each affected platform together with its
 * paused value read before the change, and caches the context. Revert walks those records by index
 * and calls Pause or Unpause to restore each platform's earlier state. Cleanup nulls the two
 * record lists.
 */
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Pauses or unpauses a Moving Platform.
    /// </summary>
    /// <param name="target">The target Moving Platform.</param>
    /// <param name="pause">Whether to pause or unpause.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Pauses or unpauses a Moving Platform.",
        "target: The target Moving Platform.",
        "pause: Whether to pause or unpause."
    )]
    public class PauseMovingPlatformAction : CATRevertOnStopAction
    {
        [Tooltip("The target Moving Platform.")]
        public CATarget target;
        [Tooltip("Whether to pause or unpause.")]
        public BoolValue pause;

        /// <summary>
        /// platforms[i] and originalValues[i] describe the same platform; DoAction appends to both
        /// lists in the same branch, so their counts match.
        /// </summary>
        private List<MovingPlatformBehavior> platforms;
        private List<bool> originalValues;
        /// <summary>
        /// Revert takes no parameters, so it reuses the context from the last DoAction.
        /// </summary>
        private CATContext cachedContext;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            platforms = new List<MovingPlatformBehavior>();
            originalValues = new List<bool>();
            cachedContext = context;

            target.WithTargets(context, (obj) =>
            {
                // Pause or unpause moving platforms if any exist.
                MovingPlatformBehavior[] tempPlatforms = obj.GetComponentsInChildren<MovingPlatformBehavior>();
                for (int i = 0; i < tempPlatforms.Length; i++)
                {
                    if (tempPlatforms[i].IsRunning)
                    {
                        platforms.Add(tempPlatforms[i]);
                        // The old state is read before Pause or Unpause runs; reading it
                        // afterwards would record the new state and Revert would change nothing.
                        originalValues.Add(tempPlatforms[i].paused.GetValue(context));
                        // pause is evaluated again for each running platform rather than once per
                        // action.
                        if (pause.GetValue(context))
                        {
                            tempPlatforms[i].Pause(context);
                        }
                        else
                        {
                            tempPlatforms[i].Unpause(context);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Drops the references to the recorded platforms and their earlier states once the base
        /// cleanup has run.
        /// </summary>
        protected override void Cleanup()
        {
            base.Cleanup();
            platforms = null;
            originalValues = null;
        }

        /// <summary>
        /// Revert the paused values of all moving platforms to their original values.
        /// </summary>
        protected override void Revert()
        {
            // Example: platforms recorded as [true, false] get Pause then Unpause, whatever value
            // pause set them to.
            for (int i = 0; i < platforms.Count; i++)
            {
                if (originalValues[i])
                {
                    platforms[i].Pause(cachedContext);
                }
                else
                {
                    platforms[i].Unpause(cachedContext);
                }
            }
        }

        /// <summary>
        /// target and pause are both checked as fields, on top of the base results.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("pause"));
            return results;
        }
    }
}
