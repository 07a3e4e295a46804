/*
 * Moves each resolved target around by pathing, either to random nearby positions or among a list
 * of patrol points. Run chooses the mode per target by whether patrolPoints resolves to any
 * objects. RandomWander draws random offsets, optionally rejecting them until they lie within
 * maxDistanceFromHome of homePosition. PatrolWander picks random available points or follows a
 * point's GetNext. Both loops send the walking speed to SetAnimationParameter each frame, pause
 * between moves, and end once IsRunning is false.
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
    ///<summary>Cause the target to wander randomly around the world.</summary>
    ///<param name="target">The target that should wander.</param>
    ///<param name="patrolPoints">An optional list of patrol points to wander to.</param>
    ///<param name="minDistancePerMove">If no patrol points are specified, the minimum distance to move each action.</param>
    ///<param name="maxDistancePerMove">If no patrol points are specified, the maximum distance to move each action.</param>
    ///<param name="useHomePosition">Enable or disable a home position to keep the target close to an area.</param>
    ///<param name="homePosition">If useHomePosition is enabled, this defines the home position.</param>
    ///<param name="maxDistanceFromHome">If useHomePosition is enabled, this defines the maximum distance to wander from home.</param>
    ///<param name="minDelay">The minimum amount of time in seconds to remain at a location each action.</param>
    ///<param name="maxDelay">The maximum amount of time in seconds to remain at a location each action.</param>
    ///<param name="is2D">Set this if the game is 2D.</param>
    ///<param name="animationTarget">The target for animations.</param>
    ///<param name="walkParameterName">The name of the parameter to set when walking.</param>
    [CATegory("Action/RPG/NPCs")]
    [CATDescription("Cause the target to wander randomly around the world.",
                    "target: The target that should wander.",
                    "patrolPoints: An optional list of patrol points to wander to.",
                    "minDistancePerMove: If no patrol points are specified, the minimum distance to move each action.",
                    "maxDistancePerMove: If no patrol points are specified, the maximum distance to move each action.",
                    "useHomePosition: Enable or disable a home position to keep the target close to an area.",
                    "homePosition: If useHomePosition is enabled, this defines the home position.",
                    "maxDistanceFromHome: If useHomePosition is enabled, this defines the maximum distance to wander from home.",
        "minDelay: The minimum amount of time in seconds to remain at a location each action.",
        "maxDelay: The maximum amount of time in seconds to remain at a location each action.",
                    "is2D: Set this if the game is 2D.",
                    "animationTarget: The target for animations.",
                    "walkParameterName: The name of the parameter to set when walking.")]
    public class WanderBehavior : CATAction {
        [Tooltip("The target that should wander.")]
        public CATarget target;
        [Tooltip("An optional list of patrol points to wander to.")]
        public GameObjectListValue patrolPoints;
        [Tooltip("If no patrol points are specified, the minimum distance to move each action.")]
        public FloatValue minDistancePerMove;
        [Tooltip("If no patrol points are specified, the maximum distance to move each action.")]
        public FloatValue maxDistancePerMove;
        [Tooltip("Enable or disable a home position to keep the target close to an area.")]
        public BoolValue useHomePosition;
        [Tooltip("If useHomePosition is enabled, this defines the home position.")]
        public CATargetPosition homePosition;
        [Tooltip("If useHomePosition is enabled, this defines the maximum distance to wander from home.")]
        public FloatValue maxDistanceFromHome;
        [Tooltip("The minimum amount of time in seconds to remain at a location each action.")]
        public FloatValue minDelay;
        [Tooltip("The maximum amount of time in seconds to remain at a location each action.")]
        public FloatValue maxDelay;
        [Tooltip("Set this if the game is 2D.")]
        [FormerlySerializedAs("Is2D")]
        public BoolValue is2D;
        [Header("Animation")]
        [Tooltip("The target for animations.")]
        public CATarget animationTarget = new CATarget();
        [Tooltip("The name of the parameter to set when walking.")]
        public StringValue walkParameterName;

        ///<summary>See <see cref="CATerpillar.CATAction.Run(CATContext)"/></summary>
        public override EldeVia.Deferred Run(CATContext context)
        {
            // A second Run while already running starts no new coroutines, so each target keeps
            // one wander loop.
            if(IsRunning) { return base.Run(context); }
            var rv = base.Run(context);

            // This list is resolved with the caller's context only to choose the mode.
            // PatrolWander resolves it again with the per-target context.
            var points = patrolPoints.GetValue(context);
            target.WithTargets(context, (obj) => {
                if(points.Count > 0) {
                    StartCoroutine(PatrolWander(obj, context));
                } else {
                    StartCoroutine(RandomWander(obj, context));
                }
            });

            return rv;
        }
        IEnumerator RandomWander(GameObject target, CATContext context) {
            var pman = target.GetOrAddPathingManager();

            // Values such as home position and distances are read through a context that wraps the
            // wandering object.
            context = new CATContext(context, target);
            while(IsRunning) {
                var destination = default(Vector3);
                while(IsRunning) {
                    // In 3D, onUnitSphere gives a unit direction that includes a vertical part. In
                    // 2D, insideUnitCircle gives a Vector2 of length up to 1, converted with z =
                    // 0, so the actual move can be shorter than the drawn distance.
                    var direction = UnityEngine.Random.onUnitSphere;
                    if(is2D.GetValue(context)) {
                        direction = UnityEngine.Random.insideUnitCircle;
                    }
                    var distance = UnityEngine.Random.Range(minDistancePerMove.GetValue(context), maxDistancePerMove.GetValue(context));
                    var delta = direction * distance;
                    destination = target.transform.position + delta;

                    // With a home position, a candidate is kept only if it is strictly closer than
                    // maxDistanceFromHome to the first home position; otherwise a new one is drawn
                    // after 0.2 s. Example: home at the origin, limit 10, standing at (8,0,0); an
                    // offset of (5,0,0) gives (13,0,0), distance 13, so it is rejected. If no draw
                    // can land inside the limit, this keeps retrying until the action stops.
                    if(useHomePosition.GetValue(context)) {
                        var hp = homePosition.FirstPosition(context);
                        var mdfh = maxDistanceFromHome.GetValue(context);
                        var dist = (destination - hp).magnitude;
                        if(dist < mdfh) {
                            break;
                        }
                    } else {
                        break;
                    }
                    yield return new WaitForSeconds(0.2f);
                }
                // Stopping during the search leaves the loop before any destination is set.
                if(!IsRunning) {
                    break;
                }
                pman.Destination = destination;
                // The 0.2 s pause happens only when the pathing manager is not yet moving right
                // after the destination is set.
                if(!pman.IsMoving) {
                    yield return new WaitForSeconds(0.2f);
                }

                while(pman.IsMoving) {
                    yield return new WaitForEndOfFrame();
                    SetAnimationParameter(context, pman.Velocity.magnitude);
                    if(!IsRunning) { break; }
                }
                SetAnimationParameter(context, 0.0f);

                // Time spent at the destination is drawn between minDelay and maxDelay before the
                // next move is searched.
                var delay = UnityEngine.Random.Range(minDelay.GetValue(context), maxDelay.GetValue(context));
                yield return new WaitForSeconds(delay);
            }
        }
        IEnumerator PatrolWander(GameObject target, CATContext context) {
            var pman = target.GetOrAddPathingManager();

            context = new CATContext(context, target);
            var points = patrolPoints.GetValue(context);
            GameObject nextPoint = null;
            while(IsRunning) {
                // A point handed over by GetNext skips the random pick and its availability check.
                GameObject currentPoint = nextPoint;
                nextPoint = null;
                while(currentPoint == null && IsRunning) {
                    // Random.Range with ints excludes the upper bound, so any index of points can
                    // be drawn. An unavailable pick is retried after 0.5 s until one is available
                    // or the action stops.
                    var currentPointIndex = UnityEngine.Random.Range(0, points.Count);
                    var pt = points[currentPointIndex];
                    var ppt = pt.GetComponent<PatrolPoint>();
                    if(ppt != null) {
                        var dfrd = ppt.IsAvailable(context);
                        yield return dfrd;
                        if((bool)dfrd.result) {
                            currentPoint = pt;
                            break;
                        }
                    } else {
                        currentPoint = pt;
                        break;
                    }
                    yield return new WaitForSeconds(0.5f);
                }
                // currentPoint is still null here only when the action stopped during the pick.
                if(currentPoint == null) {
                    break;
                }
                pman.Destination = currentPoint.transform.position;
                // A short wait comes before IsMoving is tested, as in RandomWander.
                yield return new WaitForSeconds(0.2f);

                while(pman.IsMoving) {
                    yield return new WaitForEndOfFrame();
                    SetAnimationParameter(context, pman.Velocity.magnitude);
                    if(!IsRunning) { break; }
                }
                var pp = currentPoint.GetComponent<PatrolPoint>();
                // At a PatrolPoint, Enter, Leave and GetNext run in order. A null next point waits
                // one second, and then the next pass picks at random. Plain objects get a random
                // dwell between minDelay and maxDelay instead.
                if(pp != null) {
                    SetAnimationParameter(context, 0.0f);
                    yield return pp.Enter(context);
                    if(!IsRunning) { break; }
                    yield return pp.Leave(context);

                    var dfrd = pp.GetNext(context);
                    yield return dfrd;
                    if(dfrd.result != null) {
                        // The next point from GetNext is visited on the following pass instead of
                        // a random pick.
                        nextPoint = dfrd.result as GameObject;
                    } else {
                        yield return new WaitForSeconds(1.0f);
                    }
                } else {
                    var delay = UnityEngine.Random.Range(minDelay.GetValue(context), maxDelay.GetValue(context));
                    SetAnimationParameter(context, 0.0f);
                    yield return new WaitForSeconds(delay);
                }
            }
        }

        ///<summary>Set the animation parameter.</summary>
        ///<param name="context">The context for finding the targets.</param>
        ///<param name="vel">The velocity (or amount) to set.</param>
        public void SetAnimationParameter(CATContext context, float vel) {
            // Matches PatrolBehavior.SetAnimationParameter: the first animator parameter named
            // walkParameterName is set as Bool (true above zero), Float (raw speed) or Int
            // (Math.Round, halves to even, so 0.5 gives 0). Other parameter types and objects
            // without an Animator are ignored.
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
            rv.AddRange(ValidateField("patrolPoints"));
            rv.AddRange(ValidateField("minDistancePerMove"));
            rv.AddRange(ValidateField("maxDistancePerMove"));
            rv.AddRange(ValidateField("useHomePosition"));
            rv.AddRange(ValidateField("homePosition"));
            rv.AddRange(ValidateField("maxDistanceFromHome"));
            rv.AddRange(ValidateField("minDelay"));
            rv.AddRange(ValidateField("maxDelay"));
            rv.AddRange(ValidateField("is2D"));
            rv.AddRange(ValidateField("animationTarget"));
            rv.AddRange(ValidateField("walkParameterName"));

            return rv;
        }
    }
}
