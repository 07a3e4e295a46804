/*
 * Requests a waypoint path from the first start position to the first end position, always in the
 * "default" group. When the path arrives, each target's WaypointPathingManager is given a copy of
 * it. Run only sends the request. ReceivePath assigns the path to every target and then stops the
 * action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.AI;
using EldeVia.CAT;

namespace EldeVia.AI
{
    [CATegory ("Action/AI")]
    [CATDescription ("Calculates a path and then sets target agent(s) on that path.",
        "target: The target agent(s) to path.",
        "start: Start position for the path.",
        "end: End position for the path.")]
    public class SetWaypointDestinationAction : CATAction
    {
        [Tooltip ("The target agent(s) to path.")]
        public CATarget target;
        [Tooltip ("Start position for the path.")]
        public CATargetPosition start;
        [Tooltip ("End position for the path.")]
        public CATargetPosition end;

        public override Deferred Run (CATContext context)
        {
            // A repeated Run while already running goes straight to the base class without a new
            // request.
            if (IsRunning) {
                return base.Run (context);
            }

            Deferred ret = base.Run (context);

            Conductor conductor = Conductor.GetConductor ();
            // Without a Conductor or a pathing service, the error is logged and the base Deferred
            // is returned without a path request.
            if (conductor == null) {
                Debug.LogError ("A Conductor and Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return ret;
            }
            IPathingService pathingService = conductor.GetLocalServiceByInterface<IPathingService> ();
            if (pathingService == null) {
                Debug.LogError ("The Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return ret;
            }

            // Only the first position of each target list is used.
            Vector3 startVector = start.FirstPosition (context);
            Vector3 endVector = end.FirstPosition (context);

            // The group name is fixed here rather than read from a field.
            Deferred pathDeferred = pathingService.FindWaypointPath (startVector, endVector, "default");
            pathDeferred.AddCallback (ReceivePath, context);

            return ret;
        }

        private object ReceivePath (object result, object[] args)
        {
            // The context was passed to AddCallback in Run and arrives as args[0].
            Stack<Vector3> path = (Stack<Vector3>)result;
            CATContext context = (CATContext)args [0];

            target.WithTargets (context, delegate(GameObject obj) {
                // Each target gets a WaypointPathingManager if it lacks one, and its own copy of
                // the path (a stack copied twice keeps its order).
                WaypointPathingManager pather = obj.GetOrAddComponent<WaypointPathingManager>();
                pather.SetPath (new Stack<Vector3> (new Stack<Vector3> (path)));
            });
            // The action stops only after every target has received its path.
            Stop ();

            return result;
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("start"));
            results.AddRange (ValidateField ("end"));

            if (target != null && target.type == CATargetType.None) {
                results.Add (ValidationResult.Warning (this, "target", "Setting target to None will make this action do nothing."));
            }
            return results;
        }
    }
}
