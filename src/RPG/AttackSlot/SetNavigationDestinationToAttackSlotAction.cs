using System.Collections;
using System.Collections.Generic;
using EldeVia.AI;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot {
	
	/// <summary>
	/// CAT action to set the navigation destination to an attack slot.
	/// </summary>
	[CATegory("Action/RPG/Attack Slot")]
	[CATDescription("Sets the destination of the targeted NavMeshAgent(s) to an attack slot on the attack target.",
		"target: The object(s) to set the destination of.",
		"destination: The new destination position.")]
	public class SetNavigationDestinationToAttackSlotAction : CATAction {
		/// <summary>
		/// The target unit.
		/// </summary>
		[Tooltip("The object(s) to set the destination of.")]
		public CATarget target;
		/// <summary>
		/// The character whose attack slots to move the attacker to.
		/// </summary>
		[Tooltip("The new destination position.")]
		public CATarget attackTarget;
		
		/// <summary>
		/// If checked, the destination will be updated several times per second.
		/// </summary>
		[Tooltip("If checked, the destination will be updated several times per second.")]
		public bool continuous;

		/// <summary>
		/// Whether the action should run continuously.
		/// </summary>
		public override bool IsContinuous { get { return continuous; } }

		/// <summary>
		/// Whether the action should run instantly.
		/// </summary>
		public override bool IsInstant { get { return !continuous; } }

		/// <summary>
		/// Start running the action.
		/// </summary>
		public override Deferred Run(CATContext context) {
			// A repeated Run while running only goes to the base and does not start a second
			// update loop.
			if (IsRunning) {
				return base.Run(context);
			}

			var ret = base.Run(context);

			SetDestination(context);

			if (continuous) {
				// In continuous mode the destination is refreshed until the action stops, so a
				// moving attack target is followed.
				StartCoroutine(UpdateLoop(context));
			} else {
				Stop();
			}

			return ret;
		}

		private void SetDestination(CATContext context) {
			// Only the first attack target is used; without an AttackSlotManager on it no
			// destination is set.
			var att = attackTarget.First(context);
			if (att == null) {
				return;
			}
			var mgr = att.GetComponent<AttackSlotManager>();
			if (mgr == null) {
				return;
			}

			target.WithTargets(context, obj => {
				// A pathing manager is added to targets that lack one; if none can be had, that
				// target is skipped.
				var pm = obj.GetOrAddPathingManager();

				if (pm == null) {
					return;
				}

				pm.Destination = mgr.GetSlotPosition(obj);
			});
		}

		private IEnumerator UpdateLoop(CATContext context) {
			while (IsRunning) {
				// A refresh every 0.2 seconds gives about five updates per second; the first
				// refresh comes 0.2 seconds after the one in Run.
				yield return new WaitForSeconds(0.2f);
				SetDestination(context);
			}
		}

		
		/// <summary>
		/// Checks the scene for any potential problems. GUI Only.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var output = base.Validate();

			output.AddRange(ValidateField("target"));
			output.AddRange(ValidateField("attackTarget"));

			if (target.type == CATargetType.None) {
				output.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return output;
		}
	}

}
