using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot {
	
	/// <summary>
	/// Move to attack slot action
	/// </summary>
	[CATegory("Action/RPG/Attack Slot")]
	[CATDescription("Moves the targeted object(s) to their attack slot on the attack target.",
		"target: The object(s) to change the position of.",
		"attackTarget: The character whose attack slots to move the target(s) to.",
		"durationOrSpeed: If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for instant movement.","curve: If using the Duration Movement Type, the rate of movement over the duration.",
		"movementType: How the target(s) should move.",
		"x: Should moving be enabled on the X-Axis?",
		"y: Should moving be enabled on the Y-Axis?",
		"z: Should moving be enabled on the Z-Axis?",
		"clampToGround: Should the target(s) be clamped to the ground?",
		"clampDistance: If clamping the target(s) to the ground, how offset between the target(s) and the ground.")]
	public class MoveToAttackSlotAction : CATAction {
		/// <summary>
		/// The object(s) to change the position of.
		/// </summary>
		[Tooltip("The object(s) to change the position of.")]
		public CATarget target;
		/// <summary>
		/// The character whose attack slots to move the target to.
		/// </summary>
		[Tooltip("The attack target to move the target(s) to.")]
		public CATarget attackTarget;
		/// <summary>
		/// The duration for the move.
		/// </summary>
		[Tooltip("If using the Duration Movement Type, how long the move should take in seconds. For all else how fast the targets should move to the destination. Set to 0 for instant movement.")]
		public FloatValue durationOrSpeed;
	
		/// <summary>
		/// How the target should move.
		/// </summary>
		[Tooltip("How the target(s) should move.")]
		public MovementType movementType;		
	
		/// <summary>
		/// The rate of movement over the duration.
		/// </summary>
		[Tooltip("If using the Duration Movement Type, the rate of movement over the duration.")]
		public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
		
		/// <summary>
		/// Enable movement on the X-Axis.
		/// </summary>
		[Tooltip("Should moving be enabled on the X-Axis?")]
		public BoolValue x = new BoolValue(true);
		/// <summary>
		/// Enable movement on the Y-Axis.
		/// </summary>
		[Tooltip("Should moving be enabled on the Y-Axis?")]
		public BoolValue y = new BoolValue(true);
		/// <summary>
		/// Enable movement on the Z-Axis.
		/// </summary>
		[Tooltip("Should moving be enabled on the Z-Axis?")]
		public BoolValue z = new BoolValue(true);

		/// <summary>
		/// Should the target be clamped to the ground?
		/// </summary>
		[Tooltip("Should the target(s) be clamped to the ground?")]
		public BoolValue clampToGround;
		/// <summary>
		/// How far above the ground should the target be?
		/// </summary>
		[Tooltip("If clamping the target(s) to the ground, how offset between the target(s) and the ground.")]
		public FloatValue clampDistance;

		private float elapsed;
		private List<GameObject> targets;
		private List<Vector3> startPositions;
		/// <summary>
		/// Cache certain values incase they are accessed randomly
		/// </summary>
		private float cachedDuration;
		/// <summary>
		/// Axis and clamp settings are read once in Run, so later changes to the values do not
		/// affect a move in progress.
		/// </summary>
		private bool cachedX, cachedY, cachedZ;
		private bool cachedClampToGround;
		private float cachedClampDistance;

		private AttackSlotManager manager;
		/// <summary>
		/// Whether the action should run continuously.
		/// </summary>
		public override bool IsContinuous { get { return movementType == MovementType.Continuous; } }

		/// <summary>
		/// Whether the action should run instantly.
		/// </summary>
		public override bool IsInstant { get { return durationOrSpeed.IsReference == false && durationOrSpeed.value == 0f && movementType != MovementType.Continuous; } }

		/// <summary>
		/// Start running the action.
		/// </summary>
		public override Deferred Run(CATContext context) {
			// A repeated Run while moving returns the same deferred instead of restarting the
			// move.
			if (IsRunning) {
				return runDeferred;
			}

			var output = base.Run(context);

			elapsed = 0;
			startPositions = new List<Vector3>();
			targets = new List<GameObject>();
			target.WithTargets(context, obj => {
				targets.Add(obj);
				// startPositions is kept parallel to targets by index; Duration movement lerps
				// from these.
				startPositions.Add(obj.transform.position);
			});
			var att = attackTarget.First(context);
			manager = att == null ? null : att.GetComponent<AttackSlotManager>();
			// Without an AttackSlotManager on the first attack target the action stops at once and
			// nothing moves.
			if (manager == null) {
				Stop();
				return output;
			}
			cachedDuration = durationOrSpeed.GetValue(context);
			cachedX = x.GetValue(context);
			cachedY = y.GetValue(context);
			cachedZ = z.GetValue(context);

			cachedClampToGround = clampToGround.GetValue(context);
			cachedClampDistance = clampDistance.GetValue(context);

			// A zero or negative duration or speed snaps each target to its slot on the enabled
			// axes and, unless the move is continuous, finishes in the same call.
			if (cachedDuration <= 0) {
				for (int i = 0; i < targets.Count; i++) {
					var dest = manager.GetSlotPosition(targets[i]);
					var orig = targets[i].transform.position;
					targets[i].transform.position = new Vector3(cachedX ? dest.x : orig.x, cachedY ? dest.y : orig.y, cachedZ ? dest.z : orig.z);
				}
				if (movementType != MovementType.Continuous) {
					Stop();
				}
			}

			return output;
		}

		/// <summary>
		/// Determine the position of the target.
		/// </summary>
		private void Update() {
			if (IsRunning) {
				elapsed += Time.deltaTime;
				for (int i = 0; i < targets.Count; i++) {
					// The slot position is fetched every frame, so a moving attack target is
					// followed.
					var dest = manager.GetSlotPosition(targets[i]);
					if (movementType == MovementType.Duration) {
						// Progress is elapsed over duration; with a 2 second duration, 0.5 seconds
						// in evaluates the curve at 0.25.
						targets[i].transform.position = Vector3.Lerp(startPositions[i], dest, curve.Evaluate(elapsed / cachedDuration));
					}else{
						if (cachedDuration <= 0f) {
							var orig = targets[i].transform.position;
							targets[i].transform.position = new Vector3(cachedX ? dest.x : orig.x, cachedY ? dest.y : orig.y, cachedZ ? dest.z : orig.z);
							if (movementType != MovementType.Continuous) {
								Stop();
							}
						} else {
							// Here the value is a speed: at 4 units per second and 0.02 seconds
							// per frame, a step is 0.08 units.
							var diff = ((dest - targets[i].transform.position).normalized * cachedDuration) * Time.deltaTime;
							if (!cachedX) { 
								diff.x = 0f;
								dest.x = targets[i].transform.position.x;
							}
							if (!cachedY) { 
								diff.y = 0;
								dest.y = targets[i].transform.position.y;
							}
							if (!cachedZ) { 
								diff.z = 0;
								dest.z = targets[i].transform.position.z;
							}
						
							targets[i].transform.position += diff;
							// Only enabled axes count toward the remaining distance, because
							// disabled ones were copied from the current position.
							var mag = targets[i].transform.position - dest;
							if (!cachedX) {
								mag.x = 0f;
							}
							if (!cachedY) {
								mag.y = 0;
							}
							if (!cachedZ) {
								mag.z = 0;
							}
							// Within one step of the slot the target snaps onto it, to avoid
							// overshooting back and forth.
							if (mag.magnitude <= cachedDuration * Time.deltaTime) {
								targets[i].transform.position = dest;
								if (cachedClampToGround) {
									Clamp(targets[i].transform);
								}
								// Non-continuous moves stop as soon as any one target arrives;
								// continuous moves keep tracking.
								if (movementType != MovementType.Continuous) {
									Stop();
									break;
								}
							}
						}

						if (cachedClampToGround) {
							Clamp(targets[i].transform);
						}
					}
				}
				// Duration moves end once elapsed time reaches the duration.
				if (movementType == MovementType.Duration && elapsed >= cachedDuration) {
					Stop();
				}
			}
		}

		private void Clamp(Transform transform) {
			RaycastHit hit;
			// The ray starts 1 unit above the object so ground at or slightly above its feet is
			// still hit.
			if (Physics.Raycast(new Vector3(
					transform.position.x,
					transform.position.y+1,
					transform.position.z),
					-Vector3.up,
					out hit)) {
				// Only the height changes; with no ground below the position is left as it is.
				transform.position = new Vector3(
					transform.position.x,
					hit.point.y + cachedClampDistance,
					transform.position.z);
			}
		}

		/// <summary>
		/// Manually stop the action.
		/// </summary>
		public override bool Stop() {
			// Clearing these ends per-frame work, since Update only runs while IsRunning.
			targets = null;
			startPositions = null;
			manager = null;
			return base.Stop();
		}
		
		/// <summary>
		/// Checks the scene for any potential problems. GUI Only.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var output = base.Validate();

			output.AddRange(ValidateField("target"));
			output.AddRange(ValidateField("durationOrSpeed"));
			output.AddRange(ValidateField("attackTarget"));

			output.AddRange(ValidateField("x"));
			output.AddRange(ValidateField("y"));
			output.AddRange(ValidateField("z"));
			output.AddRange(ValidateField("clampToGround"));
			output.AddRange(ValidateField("clampDistance"));

			if (target != null && target.type == CATargetType.None) {
				output.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			if (durationOrSpeed != null && movementType == MovementType.Duration && durationOrSpeed.IsReference == false && durationOrSpeed.value < 0f) {
				output.Add(ValidationResult.Warning(this, "duration", "Cannot evaluate over a duration less than zero, duration will be treated as if it were 0."));
			}
			if (x != null && y != null && z != null &&
				x.IsReference == false && y.IsReference == false && z.IsReference == false &&
				x.value == false && y.value == false && z.value == false) {
				output.Add(ValidationResult.Warning(this, "x", "All axis are disabled, nothing will happen."));
				output.Add(ValidationResult.Warning(this, "y", "All axis are disabled, nothing will happen."));
				output.Add(ValidationResult.Warning(this, "z", "All axis are disabled, nothing will happen."));
			}

			return output;
		}
	}

}
