using EldeVia.CAT;
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Destroy all things spawned by the target spawn camp.
    /// </summary>
    /// <param name="target">The spawn camp(s) to destroy all spawned things from.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Destroy all things spawned by the target spawn camp.",
        "target: The spawn camp(s) to destroy all spawned things from."
    )]
    public class DestroySpawnCampSpawnedThingsAction : CATInstantAction
    {
        [Tooltip("The spawn camp(s) to destroy all spawned things from.")]
        public CATarget target;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            // Camps on each target and in its children are covered. Camps that are not running are
            // skipped, and a target with no running camp is left alone.
            target.WithTargets(context, (obj) =>
            {
                // Destroy all spawns from all spawn camps if any exist.
                SpawnCampBehavior[] spawnCamps = obj.GetComponentsInChildren<SpawnCampBehavior>();
                for (int i = 0; i < spawnCamps.Length; i++)
                {
                    if (spawnCamps[i].IsRunning)
                    {
                        // DestroyAll takes no context, unlike the destructible variant of this
                        // action.
                        spawnCamps[i].DestroyAll();
                    }
                }
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }
}
