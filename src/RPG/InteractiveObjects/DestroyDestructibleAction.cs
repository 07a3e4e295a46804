using EldeVia.CAT;
using EldeVia.CAT.Values;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Causes a Destructible to be immediately destroyed.
    /// </summary>
    /// <param name="target">The Destructible(s) to destroy.</param>
    [CATegory("Action/RPG/Interactive Objects")]
    [CATDescription(
        "Causes a Destructible to be immediately destroyed.",
        "target: The Destructible(s) to destroy."
    )]
    public class DestroyDestructibleAction : CATInstantAction
    {
        [Tooltip("The Destructible(s) to destroy.")]
        public CATarget target;

        /// <summary>
        /// Do the action.
        /// </summary>
        /// <param name="context">The context to execute the action from.<param>
        protected override void DoAction(CATContext context)
        {
            // Every running DestructibleBehavior on each target or in its children is destroyed. A
            // target with none running is left alone.
            target.WithTargets(context, (obj) =>
            {
                // Destroy all running destructibles if any exist.
                DestructibleBehavior[] destructibles = obj.GetComponentsInChildren<DestructibleBehavior>();
                for (int i = 0; i < destructibles.Length; i++)
                {
                    if (destructibles[i].IsRunning)
                    {
                        // The destructible gets a context built from the action context and the
                        // matched target object, not from the destructible's own object.
                        CATContext dcontext = new CATContext(context, obj);
                        destructibles[i].DestroyAll(dcontext);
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
