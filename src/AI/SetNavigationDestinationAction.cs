/*
 * Points each target's pathing manager, added if it is missing, at the first destination position
 * using the group value. Without continuous, Run sets the destination once and stops at once. With
 * continuous, the action stays running and a coroutine reapplies the destination every 0.2 s until
 * it stops. IsContinuous and IsInstant both follow the continuous flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AI
{
    [CATegory ("Action/AI")]
    [CATDescription ("Sets the destination of the targeted NavMeshAgent(s).",
        "target: The object(s) to set the destination of.",
        "group: The waypoint group to use if that type of pathing is available.",
        "destination: The new destination position.")]
    public class SetNavigationDestinationAction : CATAction
    {
        [Tooltip ("The object(s) to set the destination of.")]
        public CATarget target;
        [Tooltip ("The new destination position.")]
        public CATargetPosition destination;
        [Tooltip ("The waypoint group to use if that type of pathing is available.")]
        public StringValue group;
        [Tooltip("If checked, the destination will be updated several times per second.")]
        public bool continuous;

        public override bool IsContinuous {
            get {
                return this.continuous;
            }
        }

        public override bool IsInstant {
            get {
                return !continuous;
            }
        }

        public override Deferred Run (CATContext context)
        {
            if (IsRunning) {
                return base.Run (context);
            }
            Deferred ret = base.Run (context);

            // The destination is applied at once, so the first update does not wait for the 0.2 s
            // loop delay.
            SetDestination (context);
            if (this.continuous) {
                StartCoroutine(UpdateLoop(context));
            } else {
                // In one-shot mode the action ends within the same Run call.
                Stop ();
            }
            
            return ret;
        }

        /// <summary>
        /// Positions are read again on every call, so in continuous mode a moving destination is
        /// followed. An empty position list leaves every target's destination as it was.
        /// </summary>
        private void SetDestination (CATContext context)
        {
            List<Vector3> destinationList = this.destination.GetPositions (context);
            if (destinationList.Count == 0) {
                return;
            }
            // Only the first position is used; every target gets the same point.
            Vector3 destinationVector = destinationList [0];
            target.WithTargets (context, delegate(GameObject obj) {
                IPathingManager pathingMgr = obj.GetOrAddPathingManager();
                if (pathingMgr == null) {
                    return;
                }
                pathingMgr.Group = group.GetValue( context );
                pathingMgr.Destination = destinationVector;
            });
        }

        private IEnumerator UpdateLoop (CATContext context)
        {
            // IsRunning is checked before each wait, so a Stop during the wait still allows one
            // more SetDestination call after it.
            while (this.IsRunning) {
                yield return new WaitForSeconds (0.2f);
                SetDestination (context);
            }
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("destination"));
            if (target.type == CATargetType.None) {
                results.Add (ValidationResult.Warning (this, "target", "No target is specified, nothing will happen."));
            }
            return results;
        }
    }
}
