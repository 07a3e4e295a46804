/*
 * Stops waypoint path following on every target that has a WaypointPathingManager. Targets without
 * one are skipped, and no manager is added to them.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.AI;
using EldeVia.CAT;

namespace EldeVia.AI
{
    [CATegory ("Action/AI")]
    [CATDescription ("Clears the current waypoint path from an agent.",
        "target: The target(s) to clear the path of.")]
    public class ClearWaypointDestinationAction : CATInstantAction
    {
        [Tooltip ("The target(s) to clear the path of.")]
        public CATarget target;
        protected override void DoAction (CATContext context)
        {
            target.WithTargets (context, delegate(GameObject obj) {
                WaypointPathingManager pather = obj.GetComponent<WaypointPathingManager>();
                // A missing manager is skipped silently rather than added, so this action never
                // creates pathing state.
                if (pather == null) {
                    return;
                }
                pather.Stop();
            });
        }

        public override System.Collections.Generic.List<ValidationResult> Validate ()
        {
            System.Collections.Generic.List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));

            // The null check comes first so that the type is read only from an existing target.
            if (target != null && target.type == CATargetType.None) {
                results.Add (ValidationResult.Warning (this, "target", "Setting target to None will make this action do nothing."));
            }
            return results;
        }
    }
}
