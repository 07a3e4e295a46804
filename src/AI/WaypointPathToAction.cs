/*
 * Requests a waypoint path from the first start position to the first end position in the chosen
 * group, and gives each target its own copy. The action stays running while it tracks those
 * agents. Run creates the agent and subscription lists. ReceivePath fills them. StoppedAgent drops
 * an agent, with its subscriptions, once that agent raises either pathing event. When the last
 * agent is dropped, Stop releases everything. A null or empty path stops the action at once.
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
    [CATDescription ("Makes target agent(s) walk along a path between start and end.",
        "target: The target agent(s) to path.",
        "start: Start position for the path.",
        "end: End position for the path.")]
    public class WaypointPathToAction : CATAction
    {
        [Tooltip ("The target agent(s) to path.")]
        public CATarget target;
        [Tooltip ("Start position for the path.")]
        public CATargetPosition start;
        [Tooltip ("End position for the path.")]
        public CATargetPosition end;
        [Tooltip("Waypoint Group or Navigation Graph to Use")]
        public StringValue group;

        /// <summary>
        /// Each agent adds two entries, one per event, both tied to its manager.
        /// </summary>
        private List<EventSubscription> subscriptions;
        private List<WaypointPathingManager> agents;

        public override Deferred Run (CATContext context)
        {
            if (IsRunning) {
                return base.Run (context);
            }

            Deferred ret = base.Run (context);
            // The lists are created before the service checks, so a later Stop can iterate them
            // even if no request was sent.
            subscriptions = new List<EventSubscription>();
            agents = new List<WaypointPathingManager>();

            Conductor conductor = Conductor.GetConductor ();
            if (conductor == null) {
                Debug.LogError ("A Conductor and Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return ret;
            }
            IPathingService pathingService = conductor.GetLocalServiceByInterface<IPathingService> ();
            if (pathingService == null) {
                Debug.LogError ("The Pathing Service is required for CalculateWaypointPathAction.", gameObject);
                return ret;
            }

            Vector3 startVector = start.FirstPosition (context);
            Vector3 endVector = end.FirstPosition (context);

            Deferred pathDeferred = pathingService.FindWaypointPath (startVector, endVector, group.GetValue(context));
            pathDeferred.AddCallback (ReceivePath, context);

            return ret;
        }

        private object ReceivePath (object result, object[] args)
        {
            Stack<Vector3> path = (Stack<Vector3>)result;
            CATContext context = (CATContext)args [0];

            // With no usable path, no target is touched and the action ends at once.
            if (path == null || path.Count == 0) {
                Stop ();
                return path;
            }

            target.WithTargets (context, delegate(GameObject obj) {
                // Every target receives its own copy of the path (a stack copied twice keeps its order).
                WaypointPathingManager pather = obj.GetOrAddComponent<WaypointPathingManager>();
                agents.Add(pather);
                pather.SetPath (new Stack<Vector3> (new Stack<Vector3> (path)));
                subscriptions.Add(pather.Subscribe ("StartedPathing", StoppedAgent, false));
                subscriptions.Add(pather.Subscribe ("StoppedPathing", StoppedAgent, false));
            });


            return path;
        }

        /// <summary>
        /// The manager is found from the event source and one occurrence of it is removed from
        /// agents.
        /// </summary>
        private void StoppedAgent(CATEvent evt) {
            WaypointPathingManager pather = evt.source.GetComponent<WaypointPathingManager>();
            agents.Remove(pather);
            // The loop walks backwards, so RemoveAt does not shift entries that are still to be
            // visited; both subscriptions of that manager are removed.
            for (int a = subscriptions.Count-1; a > -1; a--) {
                if (object.ReferenceEquals(subscriptions[a].manager as WaypointPathingManager, pather)) {
                    subscriptions[a].Unsubscribe();
                    subscriptions.RemoveAt(a);
                }
            }
            // With three targets, the third agent to raise an event empties the list and ends the
            // action.
            if (agents.Count == 0) {
                Stop();
            }
        }

        public override bool Stop ()
        {
            // The IsRunning guard makes a second Stop return false.
            if (!IsRunning) {
                return false;
            }
            
            // Any subscriptions still open are ended before both lists are released.
            for (int a = 0; a < subscriptions.Count; a++) {
                subscriptions[a].Unsubscribe();
            }
            subscriptions = null;
            agents = null;
            return base.Stop ();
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
