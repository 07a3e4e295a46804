/*
 * Drives each resolved target around a set of patrol points by pathing. Run starts one DoPatrol
 * coroutine per target. The coroutine keeps the available points, starts at a random one, and then
 * loops: it paths there, feeds the walking speed to SetAnimationParameter each frame, and picks
 * the next point from the point's GetNext or by stepping through the list. Every loop tests the
 * shared IsRunning flag, and Stop is called when no usable point remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.NPCs {
    ///<summary>Cause a Character to move between patrol points.</summary>
    ///<param name="target">The character to make patrol.</param>
    ///<param name="firstPatrolPoint">The first patrol point to visit or a list of patrol points.</param>
    ///<param name="animationTarget">The target for animations.</param>
    ///<param name="walkParameterName">The name of the parameter to set when walking.</param>
    [CATegory("Action/RPG/NPCs")]
    [CATDescription("Cause a Character to move between patrol points.",
                    "target: The character to make patrol.",
                    "firstPatrolPoint: The first patrol point to visit or a list of patrol points.",
                    "animationTarget: The target for animations.",
                    "walkParameterName: The name of the parameter to set when walking.")]
    public class PatrolBehavior : CATAction {
        [Tooltip("The character to make patrol.")]
        public CATarget target;
        [Tooltip("The first patrol point to visit or a list of patrol points.")]
        public CATarget firstPatrolPoint;
        [Header("Animation")]
        [Tooltip("The target for animations.")]
        public CATarget animationTarget = new CATarget();
        [Tooltip("The name of the parameter to set when walking.")]
        public StringValue walkParameterName;

        ///<summary>See <see cref="CATerpillar.CATAction.Run(CATContext)"/></summary>
        public override EldeVia.Deferred Run(CATContext context)
        {
            // A second Run while already running returns the base result and starts no new
            // coroutines, so each target keeps a single patrol loop.
            if(IsRunning) { return base.Run(context); }
            var rv = base.Run(context);

            target.WithTargets(context, (obj) => {
                StartCoroutine(DoPatrol(obj, context));
            });
            
            return rv;
        }

        IEnumerator DoPatrol(GameObject target, CATContext context) {
            var pman = target.GetOrAddPathingManager();

            var availablePoints = new List<GameObject>();
            var currentPointIndex = 0;
            // Points and animation targets are resolved with a context that wraps the patrolling
            // object.
            context = new CATContext(context, target);
            var points = firstPatrolPoint.GetTargets(context);
            GameObject currentPoint = null;
            {
                var i = 0;
                // Availability is checked one point at a time, and each deferred IsAvailable is
                // awaited. Objects without a PatrolPoint component always count as available.
                while(i < points.Count) {
                    var pp = points[i].GetComponent<PatrolPoint>();
                    if(pp != null) {
                        var dfrd = pp.IsAvailable(context);
                        yield return dfrd;
                        if((bool)dfrd.result) {
                            availablePoints.Add(points[i]);
                        }
                    } else {
                        availablePoints.Add(points[i]);
                    }
                    ++i;
                }
            }

            // If this target has no available point, Stop is called on the action.
            if(availablePoints.Count == 0) {
                Stop();
                yield break;
            }

            // The start is chosen at random among the available points. Its index is then looked
            // up in the full list, because the stepping fallback below walks the full list.
            if(availablePoints.Count > 1) {
                var idx = UnityEngine.Random.Range(0, availablePoints.Count);
                currentPoint = availablePoints[idx];
            } else {
                currentPoint = availablePoints[0];
            }
            currentPointIndex = points.IndexOf(currentPoint);

            while(IsRunning) {
                pman.Destination = currentPoint.transform.position;
                // A short wait comes before IsMoving is tested. The speed goes to the animator
                // every frame of the walk and is reset to zero on arrival or stop.
                yield return new WaitForSeconds(0.2f);
                while(pman.IsMoving) {
                    yield return new WaitForEndOfFrame();
                    SetAnimationParameter(context, pman.Velocity.magnitude);
                    if(!IsRunning) { break; }
                }
                SetAnimationParameter(context, 0.0f);

                var pp = currentPoint.GetComponent<PatrolPoint>();
                if(pp != null) {
                    // At a PatrolPoint, Enter and Leave are awaited in order. If GetNext gives
                    // nothing, the character waits one second and paths to the same point again.
                    // Taking a point from GetNext does not update currentPointIndex.
                    yield return pp.Enter(context);
                    if(!IsRunning) { break; }
                    yield return pp.Leave(context);

                    var dfrd = pp.GetNext(context);
                    yield return dfrd;
                    if(dfrd.result != null) {
                        currentPoint = dfrd.result as GameObject;
                    } else {
                        yield return new WaitForSeconds(1.0f);
                    }
                } else {
                    yield return new WaitForSeconds(0.2f);

                    var ok = false;
                    var wraps = 0;
                    // This steps forward through the full list, wrapping to 0, until it finds an
                    // available point. Example with 3 points, starting at index 1, none available:
                    // it checks 2, wraps to 0 (wraps 1), checks 1 and 2, then wraps to 0 again
                    // (wraps 2) and exits. When wraps reaches 2, Stop is called whatever that last
                    // check returned.
                    while(!ok && wraps < 2) {
                        ++currentPointIndex;
                        if(currentPointIndex >= points.Count) {
                            currentPointIndex = 0;
                            ++wraps;
                        }
                        var pt = points[currentPointIndex];
                        pp = pt.GetComponent<PatrolPoint>();
                        if(pp != null) {
                            var dfrd = pp.IsAvailable(context);
                            yield return dfrd;
                            if((bool)dfrd.result) {
                                ok = true;
                            }
                        } else {
                            ok = true;
                        }
                    }
                    if(wraps < 2) {
                        currentPoint = points[currentPointIndex];
                    } else {
                        Stop();
                    }
                }
            }
        }

        ///<summary>Set the animation parameter.</summary>
        ///<param name="context">The context for finding the targets.</param>
        ///<param name="vel">The velocity (or amount) to set.</param>
        public void SetAnimationParameter(CATContext context, float vel) {
            // Only the first animator parameter with this name is set, according to its type. Bool
            // is true for any positive value and Float takes the value as is. Int uses Math.Round,
            // which rounds halves to even, so 2.5 gives 2. Triggers and objects without an
            // Animator are skipped.
            var pname = walkParameterName.GetValue(context);
            animationTarget.WithTargets(context, (obj) => {
                var anim = obj.GetComponent<Animator>();
                if(anim == null) { return; }
                for(var x = 0; x < anim.parameterCount; ++x) {
                    var param = anim.GetParameter(x);
                    if(param.name == pname) {
                        switch(param.type) {
                        case AnimatorControllerParameterType.Bool:
                            anim.SetBool(param.name, vel > 0.0f);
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
            });
        }
        ///<summary>See <see cref="CATerpillar.CATEntity.Validate()"/></summary>
        public override List<ValidationResult> Validate() {
            var rv = base.Validate();

            rv.AddRange(ValidateField("target"));
            rv.AddRange(ValidateField("firstPatrolPoint"));
            rv.AddRange(ValidateField("animationTarget"));
            rv.AddRange(ValidateField("walkParameterName"));

            return rv;
        }
    }
}
