/*
 * Asks the pathing service, found through the Conductor, for a waypoint path between start and end
 * positions, and writes the result into a Vector3 list value. Run only sends the request and
 * returns the base Deferred at once. The path arrives later in ReceivePath, which is registered as
 * a callback with the context as its argument. ReceivePath either stores a fresh list or fills the
 * existing one, draining the returned stack into it.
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
    [CATDescription ("Calculates a path through waypoints and stores it in a Vector3 List Value.",
        "start: Start position for the path.",
        "end: End position for the path.",
        "clear: Clear the list first.")]
    public class CalculateWaypointPathAction : CATAction
    {
        [Tooltip("Start position for the path.")]
        public CATargetPosition start;
        [Tooltip("End position for the path.")]
        public CATargetPosition end;
        [Tooltip("Vector3 List Value to store the resulting path in.")]
        public ValueReference storeIn;
        [Tooltip("Waypoint Group or Navigation Graph to Use")]
        public StringValue group;
        [Tooltip("Clear the list first.")]
        public BoolValue clear = new BoolValue (true);

        public override Deferred Run (CATContext context)
        {
            // A repeated Run while already running goes straight to the base class and sends no
            // second path request.
            if (IsRunning) {
                return base.Run (context);
            }

            Deferred ret = base.Run (context);

            Conductor conductor = Conductor.GetConductor ();
            // Without a Conductor or a pathing service, the error is logged and no path is
            // requested.
            if (conductor == null) {
                Debug.LogError ("A Conductor and Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return ret;
            }
            IPathingService pathingService = conductor.GetLocalServiceByInterface<IPathingService> ();
            if (pathingService == null) {
                Debug.LogError ("The Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return ret;
            }

            // Every start position is paired with every end position, so two starts and three ends
            // send six requests, each ending in its own ReceivePath call.
            start.WithPositions (context, delegate(Vector3 startVect) {
                end.WithPositions (context, delegate(Vector3 endVect) { 
                    Deferred pathDeferred = pathingService.FindWaypointPath (startVect, endVect, this.group.GetValue (context));
                    // The context is handed to the callback as its first argument and is read back
                    // as args[0] in ReceivePath.
                    pathDeferred.AddCallback (ReceivePath, context);
                });
            });
            return ret;

        }

        /// <summary>
        /// The result must be a Stack&lt;Vector3&gt;; the cast fails for any other type.
        /// </summary>
        private object ReceivePath (object result, object[] args)
        {
            Stack<Vector3> resultPath = (Stack<Vector3>)result;
            CATContext context = (CATContext)args [0];
            bool shouldClear = clear.GetValue(context);
            List<Vector3> resultList;
            // With clear set, a new empty list is stored before it is filled, so earlier contents
            // are dropped; otherwise the stored list is fetched and filled in place.
            if (shouldClear) {
                resultList = new List<Vector3> ();
                this.storeIn.SetValue (context, resultList);
            } else {
                resultList = this.storeIn.GetValue<List<Vector3>> (context);
            }
            
            // The path is appended after any existing items, from start to end.
            int insertIndex = resultList.Count;
            // Because insertIndex starts at Count, Insert acts as an append. Popping empties the
            // returned stack, so a list holding 2 items that receives a 3-point stack ends with 5
            // items and an empty stack.
            while (resultPath.Count > 0) {
                resultList.Insert (insertIndex++, resultPath.Pop ());
            }

            // The same stack object is returned, now empty.
            return result;
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("start"));
            results.AddRange (ValidateField ("end"));
            results.AddRange (ValidateField ("storeIn"));
            results.AddRange (ValidateField ("clear"));
            return results;
        }
        
    }
}
