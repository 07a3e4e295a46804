/*
 * Moves the object straight toward its destination at speed units per second and snaps onto it
 * once within one frame's step. Awake, and later Stop, set the destination to the current
 * position, so the object stays idle until a new one is given.
 */
using UnityEngine;
using UnityEngine.AI;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;

namespace EldeVia.AI {
	/// <summary>
	/// A pathing manager that moves a character in a straight line.
	/// </summary>
	public class StraightLinePathingManager : CATEventManager, IPathingManager {

		/// <summary>
		/// The movement speed.
		/// </summary>
		public float speed;
		/// <summary>
		/// The current destination.
		/// </summary>
		public Vector3 destination;

		public float Speed {
			get {
				return speed;
			}
			set {
				speed = value;
			}
		}
		public Vector3 Destination {
			get {
				return destination;
			}
			set {
				destination = value;
			}
		}

		public string Group {
			get;
			set;
		}

		/// <inheritdoc/>
		public bool IsMoving {
			get {
				return transform.position != destination;
			}
		}

		public Vector3 Velocity {
			get;
			set;
		}

		/// <inheritdoc/>
		public void Stop() {
			destination = transform.position;
			Velocity = new Vector3();
		}

		/// <inheritdoc/>
		public void Move(Vector3 delta) {
			transform.position += delta;
		}

		private void Awake() {
			destination = transform.position;
		}

		private void Update() {
			// A non-positive speed skips the frame without resetting Velocity, so Velocity keeps
			// its last value.
			if (speed <= 0) {
				return;
			}

			if (transform.position == destination) {
				Velocity = Vector3.zero;
				return;
			}

			Vector3 vel = (destination - transform.position).normalized * speed * Time.deltaTime;

			Vector3 preRun = transform.position;
			transform.position += vel;

			// With speed 5 and deltaTime 0.1 the step is 0.5, so starting 0.7 away leaves 0.2,
			// which snaps to the destination; starting 0.3 away overshoots by 0.2 and also snaps.
			if ((transform.position - destination).magnitude <= speed * Time.deltaTime) {
				transform.position = destination;
			}

			// Taken from the actual displacement, so a snapping frame reports less than full
			// speed.
			Velocity = (transform.position - preRun) / Time.deltaTime;
		}
	} // class
} // namespace
