/*
 * Turns each target object into a platform driven by its own PlatformMover, which Update advances
 * every frame using the context cached in Run. Trigger and collision enter and exit events from a
 * target's StateMachine are forwarded to that target's mover. The paused value and the Pause and
 * Unpause methods stay in sync in both directions. The action stops itself once every mover
 * reports that it is done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.InteractiveObjects
{
	[CATegory("Action/RPG/Interactive Objects")]
	[CATDescription("Makes the target into a Moving Platform.",
					"target: The object to turn into a Moving Platform.",
					"waypoints: A list of Game Object waypoints which define the path of the platform.",
					"speed: How fast to move along the path.",
					"loops: If 0, the platform will loop continuously, otherwise, it will loop this many times.",
					"pingPong: If checked, the platform will go through the waypoints in order and then back through them in reverse.",
					"pauseDuration: Defines how long to pause at each waypoint.",
					"paused: If checked, the platform will be paused and will not move.",
					"collisionBehavior: What to do if the platform collides with something.",
					"collideLayerMask: What layers can the platform collide with.")]
	public class MovingPlatformBehavior : CATAction {

		[Tooltip("The object to turn into a Moving Platform.")]
		public CATarget target;

		[Tooltip("A list of Game Object waypoints which define the path of the platform.")]
		public GameObjectListValue waypoints;

		[Tooltip("How fast to move along the path.")]
		public FloatValue speed;

		[Tooltip("If 0, the platform will loop continuously, otherwise, it will loop this many times.")]
		public IntegerValue loops;

		[Tooltip("If checked, the platform will go through the waypoints in order and then back through them in reverse.")]
		public BoolValue pingPong;

		[Tooltip("Defines how long to pause at each waypoint.")]
		public FloatValue pauseDuration;

		[Tooltip("If checked, the platform will be paused and will not move.")]
		public BoolValue paused;

		[Tooltip("What to do if the platform collides with something.")]
		public MovingPlatformCollisionBehavior collisionBehavior;

		[Tooltip("What layers can the platform collide with.")]
		public LayerMaskValue collideLayerMask = new LayerMaskValue(-1);

		private List<PlatformMover> movers = null;

		private List<EventSubscription> subs = null;

		private CATContext cachedContext = null;

		private bool pausing = false;






		/// <summary>
		/// The action is continuous when the loop count is a reference, whose value isn't fixed
		/// here, or a literal 0.
		/// </summary>
		public override bool IsContinuous {
			get {
				return (loops.IsReference || loops.value == 0);
			}
		}







		public override Deferred Run(CATContext context)
		{
			if (IsRunning) { return base.Run(context); }
			var defer = base.Run(context);

			movers = new List<PlatformMover>();
			subs = new List<EventSubscription>();
			cachedContext = context;

			int loopCount = loops.GetValue(context);
			target.WithTargets(context, (obj) => {
				// The mover's third argument is true only for a loop count of 0.
				var mover = new PlatformMover(obj, loopCount, loopCount == 0);
				movers.Add(mover);

				// Targets without a StateMachine are still moved but receive no collision events.
				var mgr = obj.GetComponent<StateMachine>();
				if (mgr != null) {
					subs.Add(mgr.Subscribe("OnTriggerEnter", (evt) => {
						mover.OnCollision(this, context, evt);
					}));

					subs.Add(mgr.Subscribe("OnTriggerExit", (evt) => {
						mover.OnCollisionExit(this, context, evt);
					}));

					subs.Add(mgr.Subscribe("OnCollisionEnter", (evt) => {
						mover.OnCollision(this, context, evt);
					}));

					subs.Add(mgr.Subscribe("OnCollisionExit", (evt) => {
						mover.OnCollisionExit(this, context, evt);
					}));
				}
			});
			// The initial paused value is applied before the change subscription exists.
			if (paused.GetValue(context)) { Pause(context); }

			subs.Add(paused.Subscribe(context, (evt) => {
				// Pause and Unpause write paused themselves, and the pausing flag makes this
				// handler ignore those writes instead of re-entering them.
				if (pausing) { return; }
				if (paused.GetValue(context)) {
					Pause(context);
				}
				else {
					Unpause(context);
				}
			}));

			return defer;
		}

		public override bool Stop()
		{
			if (!IsRunning) {
				return base.Stop();
			}

			// Null entries are skipped when the subscriptions are released.
			for (int i = 0; i < subs.Count; i++) {
				if (subs[i] != null) {
					subs[i].Unsubscribe();
				}
			}
			subs = null;

			movers = null;
			cachedContext = null;
			return base.Stop();
		}

		public void Pause(CATContext context)
		{
			// Before Run or after Stop there are no movers, and the paused value is left
			// unchanged.
			if (movers == null) {
				return;
			}

			pausing = true;
			paused.SetValue(context, true);
			for (int i = 0; i < movers.Count; i++) {
				movers[i].isMoving = false;
			}
			pausing = false;
		}

		public void Unpause(CATContext context)
		{
			if (movers == null) {
				return;
			}

			pausing = true;
			paused.SetValue(context, false);
			for (int i = 0; i < movers.Count; i++) {
				movers[i].isMoving = true;
			}
			pausing = false;
		}

		private void Update()
		{
			if (IsRunning) {
				bool allDone = true;

				// With no targets the list is empty, so allDone stays true and the action stops on
				// its first running frame.
				for (int i = 0; i < movers.Count; i++) {
					movers[i].Update(this, cachedContext);

					if (!movers[i].isDone) {
						allDone = false;
					}
				}

				// Stop releases the subscriptions and clears the movers and the cached context.
				if (allDone) {
					Stop();
				}
			}
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("waypoints"));
			results.AddRange(ValidateField("speed"));
			results.AddRange(ValidateField("loops"));
			results.AddRange(ValidateField("pingPong"));
			results.AddRange(ValidateField("pauseDuration"));
			results.AddRange(ValidateField("paused"));
			return results;
		}
	}
}
