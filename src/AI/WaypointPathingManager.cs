/*
 * Moves this GameObject along a stack of positions that the pathing service returns, going in
 * straight segments, each timed as its length divided by walkSpeed. Setting Destination asks the
 * IPathingService, found through the Conductor, for a path within the group; its callback passes
 * the stack to SetPath, which resets the timers and fires StartedPathing. Each Update either
 * interpolates toward the top of the stack or, once the segment's time has run out, pops that
 * entry, fires NewWaypointTarget, times the next segment and may fire NavDirectionChanged2D. An
 * empty or finished stack leads to Stop, which fires StoppedPathing and clears the path, the
 * destination and Velocity.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;

namespace EldeVia.AI {

	/// <summary>
	/// Manages pathing from waypoint to waypoint. Designed to be used in conjunction with PathingServices.
	/// </summary>
	public class WaypointPathingManager : CATEventManager, IPathingManager {
		/// <summary>
		/// The walk speed.
		/// </summary>
		public float walkSpeed = 5f;
		/// <summary>
		/// The group to pathfind through. Used by the pathfinding system (pathing service).
		/// </summary>
		public string group = string.Empty;
		/// <summary>
		/// Target Animator to control.
		/// </summary>
		public CATarget animationTarget = new CATarget(CATargetType.None, null);
		/// <summary>
		/// Animator parameter to control.
		/// </summary>
		public string walkAnimationParameter;
		/// <summary>
		/// A multiplier used to set the animation speed.
		/// </summary>
		public float animationSpeedMultiplier;
		/// <summary>
		/// Should diagonal movements be emitted?
		/// </summary>
		public bool emitDiagonalMovementEvents;

		/// <summary>
		/// Resolved once in Awake from animationTarget; it stays null if the target gives no
		/// GameObject, and then every animator step in Update is skipped.
		/// </summary>
		private Animator animator;
		/// <summary>
		/// Last facing that was emitted, starting at S; only CheckAndFireDirectionChange changes
		/// it.
		/// </summary>
		private AgentDirection2D direction = AgentDirection2D.S;
		private Vector3 destination;
		/// <summary>
		/// The top of the stack is the next position to reach. Null means idle, and IsMoving reads
		/// exactly that.
		/// </summary>
		private Stack<Vector3> currentPath;
		/// <summary>
		/// Start point of the current segment, which is the entry popped last; the lerp in Update
		/// runs from here to the top of the stack.
		/// </summary>
		private Vector3 currentWaypointPosition;

		/// <summary>
		/// Segment duration in seconds and the time spent on it so far. For example, a 10-unit
		/// segment at walkSpeed 5 lasts 2 s, and after 1 s the agent is halfway.
		/// </summary>
		private float moveTimeTotal;
		private float moveTimeCurrent;

		/// <inheritdoc/>
		void Awake() {
			// Setup mover target
			var go = animationTarget.First(new CATContext(gameObject));
			if (go != null) {
				animator = go.GetComponent<Animator>();
			}
		}

		public AgentDirection2D Direction {
			get {
				return direction;
			}
		}
		/// <inheritdoc/>
		public float Speed {
			get {
				return walkSpeed;
			}
			set {
				walkSpeed = value;
			}
		}
		/// <inheritdoc/>
		public Vector3 Destination {
			get {
				return destination;
			}
			// The destination is stored even when no service is found. The path comes back
			// asynchronously, so movement starts only when the callback runs SetPath.
			set {
				destination = value;

				var cond = Conductor.GetConductor();
				if (cond == null) {
					Debug.LogWarning("A Conductor is required for waypoint pathing!");
					return;
				}
				var pathingService = cond.GetLocalServiceByInterface<IPathingService>();
				if (pathingService == null) {
					Debug.LogWarning("The Pathing Service is required for waypoint pathing!");
					return;
				}

				// The path starts from the position at the moment of the request. A result that is
				// not a Stack<Vector3> becomes null here, which leaves the manager idle.
				pathingService.FindWaypointPath(transform.position, destination, group).AddCallback((object res, object[] p) => {
					var newpath = res as Stack<Vector3>;
					SetPath(newpath);
					return res;
				});
			}
		}
		/// <inheritdoc/>
		public string Group {
			get {
				return group;
			}
			set {
				group = value;
			}
		}

		/// <inheritdoc/>
		public bool IsMoving {
			// A stack that is empty but not null still counts as moving until the next Update
			// calls Stop.
			get {
				return currentPath != null;
			}
		}

		/// <inheritdoc/>
		public Vector3 Velocity {
			// Written by Update on each interpolation step and zeroed by Stop; Move does not
			// change it.
			get;
			set;
		}

		/// <summary>
		/// Sets the path to follow.
		/// </summary>
		/// <param name="newPath">The waypoint path to follow.</param>
		public void SetPath(Stack<Vector3> newPath) {
			// With both timers at zero, the next Update goes straight to the arrival branch. The
			// first entry is popped as the segment start without the agent being moved to it.
			currentPath = newPath;
			moveTimeTotal = 0;
			moveTimeCurrent = 0;
			FireEvent("StartedPathing", currentPath);
		}

		/// <inheritdoc/>
		public void Stop() {
			// The event fires before the path is cleared, so listeners receive the path that was
			// being followed.
			FireEvent("StoppedPathing", currentPath);
			currentPath = null;
			moveTimeTotal = 0;
			moveTimeCurrent = 0;
			destination = new Vector3();
			Velocity = new Vector3();
		}

		/// <inheritdoc/>
		public void Move(Vector3 delta) {
			// While a path is active, the next interpolation step sets the position again from the
			// segment endpoints, so this offset does not carry over.
			transform.position += delta;
		}

		/// <inheritdoc/>
		void Update() {
			// Without a path the walk animation bool is cleared every frame; a non-null empty
			// stack is also stopped.
			if (currentPath == null || currentPath.Count <= 0) {
				if (animator != null) {
					animator.SetBool(walkAnimationParameter, false);
				}
				// an empty path stops, as the end of a path does
				if (currentPath != null) {
					Stop();
				}
			} else {
				// Move towards next waypoint
				if (moveTimeCurrent < moveTimeTotal) {
					// The clamp keeps the lerp ratio at or below 1, so the last step lands exactly
					// on the waypoint.
					moveTimeCurrent += Time.deltaTime;
					if (moveTimeCurrent > moveTimeTotal) {
						moveTimeCurrent = moveTimeTotal;
					}

					Vector3 preRun = transform.position;
					// The interpolation runs from the segment start, not from the current
					// position, so the progress follows elapsed time alone.
					transform.position = Vector3.Lerp(currentWaypointPosition, currentPath.Peek(), moveTimeCurrent / moveTimeTotal);

					// Displacement this frame divided by frame time gives units per second, which
					// drives the animation float below.
					Velocity = (transform.position - preRun) / Time.deltaTime;

				} else {
					// arrived at waypoint
					currentWaypointPosition = currentPath.Pop();
					// Fires for every popped entry, including the final one just before Stop.
					FireEvent("NewWaypointTarget", currentWaypointPosition);
					if (currentPath.Count == 0) {
						// end of path, exit
						Stop();
					} else {
						var nextWaypointPosition = currentPath.Peek();
						moveTimeCurrent = 0f;
						// For example, popping (0,0,0) with (3,4,0) next and walkSpeed 5 gives 5 /
						// 5 = 1 second for this segment.
						moveTimeTotal = (currentWaypointPosition - currentPath.Peek()).magnitude / walkSpeed;

						// The heading is measured from where the agent actually is, not from the
						// popped entry.
						CheckAndFireDirectionChange(transform.position, nextWaypointPosition);
					}
				}

				// A float parameter gets speed times the multiplier, and only when the multiplier
				// is nonzero; a bool parameter is set true; parameters of other types are left
				// alone.
				if (animator != null && animator.HasParameter(walkAnimationParameter) ) {
					var param = animator.GetParameter(walkAnimationParameter);
					if (param.type == AnimatorControllerParameterType.Float && animationSpeedMultiplier != 0) {
						animator.SetFloat(walkAnimationParameter, Velocity.magnitude * animationSpeedMultiplier);
					}
					if (param.type == AnimatorControllerParameterType.Bool) {
						animator.SetBool(walkAnimationParameter, true);
					}
				}
			}
		}

		/// <summary>
		/// Converts the vector to the next point into a compass direction and fires
		/// NavDirectionChanged2D only when that direction changes. The Vector3 difference becomes a
		/// Vector2, so z is dropped. SignedAngle measures from up, counterclockwise positive: right
		/// (1,0) gives -90 and left gives +90.
		/// </summary>
		protected void CheckAndFireDirectionChange(Vector3 curPos, Vector3 nextPos) {
			AgentDirection2D newDir = AgentDirection2D.unknown;
			
			float curAng = Vector2.SignedAngle(Vector2.up, nextPos - curPos);
			if (emitDiagonalMovementEvents) {
				// Eight 45-degree sectors centred on multiples of 45. For example, -90 falls in
				// [-112.5, -67.5) and gives E, and 0 falls in [-22.5, 22.5) and gives N; angles
				// near ±180 reach the final else and give S.
				if (curAng >= -180 + 180 / 8f && curAng < -180 + 180 / 8f * 3) {
					newDir = AgentDirection2D.SE;
				} else if (curAng >= -180 + 180 / 8f * 3 && curAng < -180 + 180 / 8f * 5) {
					newDir = AgentDirection2D.E;
				} else if (curAng >= -180 + 180 / 8f * 5 && curAng < -180 + 180 / 8f * 7) {
					newDir = AgentDirection2D.NE;
				} else if (curAng >= -180 + 180 / 8f * 7 && curAng < -180 + 180 / 8f * 9) {
					newDir = AgentDirection2D.N;
				} else if (curAng >= -180 + 180 / 8f * 9 && curAng < -180 + 180 / 8f * 11) {
					newDir = AgentDirection2D.NW;
				} else if (curAng >= -180 + 180 / 8f * 11 && curAng < -180 + 180 / 8f * 13) {
					newDir = AgentDirection2D.W;
				} else if (curAng >= -180 + 180 / 8f * 13 && curAng < -180 + 180 / 8f * 15) {
					newDir = AgentDirection2D.SW;
				} else {
					newDir = AgentDirection2D.S;
				}
			} else {
				// Four 90-degree sectors: E is [-135, -45), N is [-45, 45), W is [45, 135), and
				// everything else is S. W is tested before N, but the ranges do not overlap.
				if (curAng >= -180 + 90 / 2f && curAng < -180 + 90 / 2f * 3) {
					newDir = AgentDirection2D.E;
				} else if (curAng >= -180 + 90 / 2f * 5 && curAng < -180 + 90 / 2f * 7) {
					newDir = AgentDirection2D.W;
				} else if (curAng >= -180 + 90 / 2f * 3 && curAng < -180 + 90 / 2f * 5) {
					newDir = AgentDirection2D.N;
				} else {
					newDir = AgentDirection2D.S;
				}
			}

				
			// Consecutive segments with the same heading fire no event.
			if (newDir != direction && newDir != AgentDirection2D.unknown) {
				direction = newDir;
				FireEvent("NavDirectionChanged2D", direction);
			}

		}

		/// <summary>
		/// A List built from a Stack enumerates top first, so actPath[0] is the next point; the
		/// line is drawn from the agent through the remaining points.
		/// </summary>
		private void OnDrawGizmosSelected() {
			if (currentPath != null) {
				var actPath = new List<Vector3>(currentPath);
				Gizmos.DrawLine(this.transform.position, actPath[0]);
				for (int i = 1; i < actPath.Count; i++) {
					Gizmos.DrawLine(actPath[i], actPath[i - 1]);
				}
			}
		}
	} // class
} // namespace
