using EldeVia.CAT;
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Destroy all things spawned by the target spawner.
    /// </summary>
    /// <param name="target">The spawner(s) to destroy all spawned things from.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Destroy all things spawned by the target spawner.",
        "target: The spawner(s) to destroy all spawned things from."
    )]
    public class DestroySpawnerSpawnedThingsAction : CATInstantAction
    {
        [Tooltip("The spawner(s) to destroy all spawned things from.")]
        public CATarget target;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            // Spawners on each target and in its children are covered. Spawners that are not
            // running are skipped, and a target with no running spawner is left alone.
            target.WithTargets(context, (obj) =>
            {
                // Destroy all spawns from all spawners if any exist.
                SpawnerBehavior[] spawners = obj.GetComponentsInChildren<SpawnerBehavior>();
                for (int i = 0; i < spawners.Length; i++)
                {
                    if (spawners[i].IsRunning)
                    {
                        // DestroyAll takes no context, unlike the destructible variant of this
                        // action.
                        spawners[i].DestroyAll();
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
