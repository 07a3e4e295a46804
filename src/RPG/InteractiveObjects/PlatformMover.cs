/*
 * Moves a GameObject along a list of waypoints, one step per Update call, and carries recorded
 * riders by the same offset. Update reads the waypoints, speed, pause duration and ping-pong flag
 * from a MovingPlatformBehavior on every call. It heads for waypoints[nextWaypoint], snaps onto it
 * when close, pauses, then advances the index by loopDirection. At the far end it either wraps to
 * waypoint 0 or reverses, and loopCount limits how many loops it runs. OnCollision and
 * OnCollisionExit, depending on the behavior's collisionBehavior, drop the platform under physics,
 * halt and resume it, or add and remove riders in the colliding list that Update moves.
 */
using UnityEngine;
using EldeVia.CAT;
using System.Collections.Generic;

namespace EldeVia.RPG.InteractiveObjects
{
    class PlatformMover
    {
        public GameObject target;
        public int loopCount;
        public bool infiniteLoops;

        /// <summary>
        /// isDone is set when loops run out or the platform falls; Update does nothing while
        /// isMoving is false.
        /// </summary>
        public bool isDone = false;
        private bool isPaused = false;
        private float elapsed = 0;

        /// <summary>
        /// Starts at 1, so the first target is the second waypoint.
        /// </summary>
        public int nextWaypoint = 1;
        public bool isMoving = true;
        /// <summary>
        /// Either +1 or -1; only ping-pong turns and the front-end turn flip it.
        /// </summary>
        public int loopDirection = 1;

        List<GameObject> colliding = new List<GameObject>();

        public PlatformMover(GameObject targ, int loops, bool infinite)
        {
            target = targ;
            loopCount = loops;
            infiniteLoops = infinite;
        }

        public void Update(MovingPlatformBehavior behavior, CATContext context)
        {
            if (!isMoving)
                return;

            // elapsed gathers deltaTime until it reaches pauseDuration; on that frame the pause
            // ends and the platform also moves.
            if (isPaused)
            {
                float pauseDuration = behavior.pauseDuration.GetValue(context);
                elapsed += Time.deltaTime;
                if (elapsed < pauseDuration)
                    return;
                isPaused = false;
            }

            List<GameObject> waypoints = behavior.waypoints.GetValue(context);

            Vector3 target_position = waypoints[nextWaypoint].transform.position;

            float speed = behavior.speed.GetValue(context);
            // The step has a fixed length of speed * deltaTime whatever the distance; for example,
            // speed 2 and deltaTime 0.5 give a step of length 1.
            Vector3 movement = (target_position - target.transform.position).normalized * speed * Time.deltaTime;

            target.transform.position += movement;
            for (int i = 0; i < colliding.Count; i++)
                colliding[i].transform.position += movement;

            // Arrival means being within one step; with a step of 1 and 0.8 left, the platform
            // snaps onto the waypoint rather than overshooting it.
            if ((target.transform.position - target_position).magnitude <= speed * Time.deltaTime)
            {
                // Keeps the position before the snap, so riders get the same small correction as
                // the platform.
                Vector3 diff = target.transform.position;
                target.transform.position = target_position;

                for (int i = 0; i < colliding.Count; i++)
                    colliding[i].transform.position += target.transform.position - diff;

                nextWaypoint += loopDirection;
                // With 4 waypoints, leaving index 3 gives 4, which is at least Count; ping-pong
                // then targets index 2 going backward, and wrapping targets index 0.
                if (nextWaypoint >= waypoints.Count)
                {
                    bool pingpong = behavior.pingPong.GetValue(context);

                    // Checked only at the far end, so a finished platform stays on the last
                    // waypoint.
                    if (loopCount <= 0 && !infiniteLoops) // No more loops, so we are done.
                    {
                        isMoving = false;
                        isDone = true;
                        return;
                    }

                    if (pingpong)
                    {
                        loopDirection = -loopDirection;
                        // Reverses onto the second-to-last waypoint, since the platform is already
                        // at the last one. The turn at the far end does not use up loopCount.
                        nextWaypoint = waypoints.Count - 2;
                    }
                    else
                    {
                        nextWaypoint = 0;
                        // A wrap back to waypoint 0 uses up a loop.
                        loopCount--;
                    }
                }
                // Reaching the front while reversing turns the platform forward again onto
                // waypoint 1, and uses up a loop.
                if (nextWaypoint < 0)
                {
                    loopDirection = -loopDirection;
                    nextWaypoint = 1;
                    loopCount--;
                }
                // Every arrival, turns included, starts a new pause from zero.
                isPaused = true;
                elapsed = 0;
            }
        }

        public void OnCollision(MovingPlatformBehavior behavior, CATContext context, CATEvent evt)
        {
            switch (behavior.collisionBehavior)
            {
                case MovingPlatformCollisionBehavior.Fall:
                    // Fall turns on physics for whichever of Rigidbody or Rigidbody2D the target
                    // has, and ends movement for good.
                    Rigidbody rb = target.GetComponent<Rigidbody>();
                    isMoving = false;
                    isDone = true;
                    if (rb != null)
                    {
                        rb.useGravity = true;
                        rb.isKinematic = false;
                    }
                    Rigidbody2D rb2 = target.GetComponent<Rigidbody2D>();
                    if (rb2 != null)
                    {
                        rb2.gravityScale = 1;
                        rb2.simulated = true;
                    }
                    break;
                case MovingPlatformCollisionBehavior.Stop:
                    isMoving = false;
                    break;
                default:
                    // A Collision is the data of a collision event and a Collider that of a
                    // trigger event; either way the other object becomes a rider.
                    if (evt.data is Collision)
                        colliding.Add((evt.data as Collision).collider.gameObject);
                    if (evt.data is Collider)
                        colliding.Add((evt.data as Collider).gameObject);
                    break;
            }
        }

        public void OnCollisionExit(MovingPlatformBehavior behavior, CATContext context, CATEvent evt)
        {
            switch (behavior.collisionBehavior)
            {
                case MovingPlatformCollisionBehavior.Stop:
                    {
                        // Stop mode resumes movement when the contact ends.
                        isMoving = true;
                        break;
                    }
                default:
                    {
                        if (evt.data is Collision)
                            colliding.Remove((evt.data as Collision).collider.gameObject);
                        if (evt.data is Collider)
                            colliding.Remove((evt.data as Collider).gameObject);
                        break;
                    }
            }
        }
    }
}
