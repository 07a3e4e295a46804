/*
 * Sets the speed of each target's pathing manager, adding one if it is missing. With revertOnStop,
 * the action stays running and remembers each manager and its previous speed, restoring them in
 * Stop. Without it, Run stops at once and the new speeds remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.AI
{
    [CATegory ("Action/AI")]
    [CATDescription ("Sets the speed of the targeted NavMeshAgent(s).",
        "target: The object(s) to set the speed of.",
        "speed: The new speed.",
        "revertOnStop: Whether to revert this action when it stops.")]
    public class SetNavigationSpeedAction : CATAction
    {
        [Tooltip ("The object(s) to set the speed of.")]
        public CATarget target;
        [Tooltip ("The new speed.")]
        public FloatValue speed = new FloatValue (3.5f);
        [Tooltip("Whether to revert this action when it stops.")]
        public bool revertOnStop;

        public override bool IsContinuous {
            get {
                return this.revertOnStop;
            }
        }

        public override bool IsInstant {
            get {
                return !this.revertOnStop;
            }
        }

        /// <summary>
        /// agents and originalSpeed are parallel lists: index a in each refers to the same manager.
        /// Both exist only while a revertOnStop run is active.
        /// </summary>
        private List<IPathingManager> agents;
        private List<float> originalSpeed;

        public override Deferred Run (CATContext context)
        {
            if (IsRunning) {
                return base.Run (context);
            }
            Deferred ret = base.Run (context);

            // The speed is evaluated once, so every target gets the same value.
            float speedVal = speed.GetValue(context);

            if (revertOnStop) {
                agents = new List<IPathingManager>();
                originalSpeed = new List<float>();
            }

            target.WithTargets (context, delegate(GameObject obj) {
                IPathingManager pathingMgr = obj.GetOrAddPathingManager();
                if (pathingMgr == null) {
                    return;
                }
                if (revertOnStop) {
                    agents.Add(pathingMgr);
                    // The old speed is recorded before it is overwritten. An agent at 2 set to 3.5
                    // is put back to 2 when the action stops.
                    originalSpeed.Add(pathingMgr.Speed);
                }
                pathingMgr.Speed = speedVal;
            });
            if (!revertOnStop) {
                Stop ();
            }
            return ret;
        }

        public override bool Stop ()
        {
            if (!IsRunning) {
                return false;
            }

            // Restoring walks the parallel lists by index. Both lists are then dropped, so the
            // next run records fresh originals.
            if (this.revertOnStop) {
                for (int a = 0; a < agents.Count; a++) {
                    agents[a].Speed = originalSpeed[a];
                }
                agents = null;
                originalSpeed = null;
            }
            return base.Stop ();
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("speed"));
            if (target.type == CATargetType.None) {
                results.Add (ValidationResult.Warning (this, "target", "No target is specified, nothing will happen."));
            }
            return results;
        }
    }
}
