/*
 * Sets walkSpeed on each target's existing WaypointPathingManager. Targets without one are
 * skipped, and no manager is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AI
{
    [CATegory ("Action/AI")]
    [CATDescription ("Sets the speed of waypoint path navigation on an agent.",
        "target: The target(s) to set the speed of.",
        "speed: The speed to set.")]
    public class SetWaypointPathSpeedAction : CATInstantAction
    {
        [Tooltip ("The target(s) to clear the path of.")]
        public CATarget target;
        [Tooltip ("The speed to set.")]
        public FloatValue speed = new FloatValue (5f);

        protected override void DoAction (CATContext context)
        {
            target.WithTargets (context, delegate(GameObject obj) {
                WaypointPathingManager pather = obj.GetComponent<WaypointPathingManager>();
                if (pather == null) {
                    return;
                }
                // The speed value is evaluated again for each target object rather than once for
                // all.
                pather.walkSpeed = speed.GetValue(context);
            });
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("speed"));
            if (target != null && target.type == CATargetType.None) {
                results.Add (ValidationResult.Warning (this, "target", "Setting target to None will make this action do nothing."));
            }
            return results;
        }
    }
}
