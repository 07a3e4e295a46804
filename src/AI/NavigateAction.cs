/*
 * Sends each target toward the first destination position through its pathing manager, adding one
 * if it is missing. It then runs as a coroutine until movement both starts and ends. DoAction
 * first polls every 0.2 s until any agent reports IsMoving. It then polls every 0.1 s, copying the
 * speed of the first moving agent into a named parameter on each collected animator. When no agent
 * moves, the parameter is reset to false or 0. Stop halts every agent and drops the list.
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
    [CATDescription ("Sets the destination of the targeted pathing agent(s).",
        "target: The object(s) to set the destination of.",
        "destination: The new destination position.",
        "group: The waypoint group to use if that type of pathing is available.",
        "animationTarget: The target for animations.",
        "walkParameterName: The name of the parameter to set when walking.")]
    public class NavigateAction : CATYieldAction
    {
        [Tooltip ("The object(s) to set the destination of.")]
        public CATarget target;
        [Tooltip ("The new destination position.")]
        public CATargetPosition destination;
        [Tooltip ("The waypoint group to use if that type of pathing is available.")]
        public StringValue group;

        [Header("Animation")]
        [Tooltip("The target for animations.")]
        public CATarget animationTarget = new CATarget(CATargetType.None);
        [Tooltip("The name of the parameter to set when walking.")]
        public StringValue walkParameterName;

        /// <summary>
        /// Filled in DoAction, one entry per target, and read by Stop to halt each agent.
        /// </summary>
        private List<IPathingManager> agents;
        /// <summary>
        /// Created only when an animation target has an Animator, so it stays null when none is
        /// found.
        /// </summary>
        private List<Animator> animators;

        protected override IEnumerator DoAction (CATContext context)
        {
            // Becomes false once a poll finds no moving agent, which ends the second loop.
            bool keepGoing = true;
            agents = new List<IPathingManager>();
            bool anyToGo = false;
            // Group and destination are read again for each target, and every target gets the
            // first destination position.
            target.WithTargets(context, delegate(GameObject obj) {
                IPathingManager mgr = obj.GetOrAddPathingManager();
                agents.Add(mgr);
                mgr.Group = this.group.GetValue(context);
                mgr.Destination = this.destination.FirstPosition(context);
                // An agent already standing at its destination never starts moving.
                anyToGo = anyToGo || obj.transform.position != mgr.Destination;
            });
            // With no targets, or none with anywhere to go, the action ends at once and no
            // animation parameters are touched.
            if (agents.Count == 0 || !anyToGo) {
                yield break;
            }

            // The parameter name is read once and reused by every later poll and by the final
            // reset.
            string pname = this.walkParameterName.GetValue(context);
            animationTarget.WithTargets(context, delegate(GameObject obj) {
                Animator anim = obj.GetComponent<Animator>();
                if (anim == null) {
                    return;
                }
                // The list is created for any Animator found, even when the name is empty, so the
                // later loops can run over an empty list.
                if (animators == null) {
                    animators = new List<Animator>();
                }
                // An empty or null name means no animator is collected and no parameter is ever
                // written.
                if (String.IsNullOrEmpty(pname)) {
                    return;
                }
                // Only animators whose controller has a parameter with exactly this name are kept;
                // one match is enough, and the search stops there.
                for (int a = 0; a < anim.parameterCount; a++) {
                    AnimatorControllerParameter param = anim.GetParameter(a);
                    if (param.name == pname) {
                        animators.Add(anim);
                        break;
                    }
                }
            });
            
            bool anyMoving = false;
            // The first loop waits until at least one agent reports movement, or until the action
            // stops. The wait runs even after movement is found, so it always lasts at least 0.2
            // s.
            while (!anyMoving && IsRunning) {
                for (int a = 0; a < agents.Count; a++) {
                    if (agents[a].IsMoving) {
                        anyMoving = true;
                        break;
                    }
                }
                yield return new WaitForSeconds(0.2f);
            }
            while (keepGoing && IsRunning) {
                yield return new WaitForSeconds(0.1f);
                // IsRunning is checked again after the wait, because Stop may have run while the
                // coroutine was suspended.
                if (!IsRunning) {
                    break;
                }
                keepGoing = false;
                float vel = 0f;
                // The speed comes only from the first moving agent. With agent A idle and agent B
                // moving at 2.4, vel is 2.4 and A is ignored.
                for (int a = 0; a < agents.Count; a++) {
                    if(agents[a].IsMoving) {
                        keepGoing = true;
                        vel = agents[a].Velocity.magnitude;
                        break;
                    }
                }
                
                if (animators != null) {
                    for (int a = 0; a < animators.Count; a++) {
                        Animator anim = animators[a];
                        for (int b = 0; b < anim.parameterCount; b++) {
                            AnimatorControllerParameter param = anim.GetParameter(b);
                            if (param.name == pname) {
                                // Bool is set true while vel > 0. Float gets the raw speed. Int
                                // gets it rounded, so 2.4 becomes 2 and 2.6 becomes 3; Math.Round
                                // rounds halves to even, so 2.5 becomes 2. Other parameter types,
                                // such as triggers, are left alone.
                                switch(param.type) {
                                    case AnimatorControllerParameterType.Bool:
                                        anim.SetBool(param.name, vel > 0f);
                                        break;
                                    case AnimatorControllerParameterType.Float:
                                        anim.SetFloat(param.name, vel);
                                        break;
                                    case AnimatorControllerParameterType.Int:
                                        anim.SetInteger(param.name, (int)Math.Round(vel));
                                        break;
                                }
                                break;
                            }
                        }
                    }
                }
            }

            // Once the loop ends, either because no agent moves or because the action stopped,
            // each matching parameter is set back to false or 0.
            if (animators != null) {
                for (int a = 0; a < animators.Count; a++) {
                    Animator anim = animators[a];
                    for (int b = 0; b < anim.parameterCount; b++) {
                        AnimatorControllerParameter param = anim.GetParameter(b);
                        if (param.name == pname) {
                            switch(param.type) {
                                case AnimatorControllerParameterType.Bool:
                                    anim.SetBool(param.name, false);
                                    break;
                                case AnimatorControllerParameterType.Float:
                                    anim.SetFloat(param.name, 0f);
                                    break;
                                case AnimatorControllerParameterType.Int:
                                    anim.SetInteger(param.name, 0);
                                    break;
                            }
                            break;
                        }
                    }
                }
            }
        }

        public override bool Stop ()
        {
            // The IsRunning guard makes a second Stop return false without touching agents.
            if (!IsRunning) {
                return false;
            }

            for (int a = 0; a < agents.Count; a++) {
                agents[a].Stop();
            }
            agents = null;
            return base.Stop ();
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("destination"));
            results.AddRange (ValidateField ("animationTarget"));
            results.AddRange (ValidateField ("walkParameterName"));
            return results;
        }
    }
}
