/*
 * Calls ResetPath on the NavMeshAgent of each target, working on Unity's agent directly rather
 * than through a pathing manager. Targets without an agent are skipped.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.AI;

namespace EldeVia.CAT
{
    [CATegory ("Action/Movement")]
    [CATDescription ("Clears the destination of the targeted NavMeshAgent(s).",
        "target: The object(s) to set the destination of.")]
    public class ClearNavigationDestinationAction : CATInstantAction
    {
        [Tooltip ("The object(s) to clear the destination of.")]
        public CATarget target;
        protected override void DoAction (CATContext context)
        {
            target.WithTargets (context, delegate(GameObject obj) {
                NavMeshAgent agent = obj.GetComponent<NavMeshAgent>();
                if (agent == null) {
                    return;
                }
                // ResetPath clears the agent's current path, so it no longer follows it toward the
                // old destination.
                agent.ResetPath();
                
            });
        }

        public override System.Collections.Generic.List<ValidationResult> Validate ()
        {
            System.Collections.Generic.List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            // A target type of None is reported as a warning, not an error, so validation still
            // passes.
            if (target.type == CATargetType.None) {
                results.Add (ValidationResult.Warning (this, "target", "No target is specified, nothing will happen."));
            }
            return results;
        }
    }
}
