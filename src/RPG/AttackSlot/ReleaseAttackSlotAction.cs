using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot {
	/// <summary>
	/// CAT action to release a reserved attack slot.
	/// </summary>
	[CATegory("Action/RPG/Attack Slot")]
	[CATDescription("Releases a previously reserved attack slot.",
		"attacker: The attacker to release the spot of.",
		"target: The target being attacked which has reserved a slot for the attacker.")]
	public class ReleaseAttackSlotAction : CATInstantAction {
		/// <summary>
		/// attacker to release the attack slot of.
		/// </summary>
		[Tooltip("The attacker to release the spot of.")]
		public CATarget attacker;
		
		/// <summary>
		/// target character of attacker which must have an attack slot manager.
		/// </summary>
		[Tooltip("The target being attacked which has reserved a slot for the attacker.")]
		public CATarget target;

		/// <summary>
		/// Run the instant.
		/// </summary>
		protected override void DoAction(CATContext context) {
			// Each target with an AttackSlotManager releases every attacker; targets without one
			// are skipped.
			target.WithTargets(context, (tobj) => {
				var mgr = tobj.GetComponent<AttackSlotManager>();
				if (mgr == null) {
					return;
				}
				
				attacker.WithTargets(context, (aobj) => {
					// Every listed attacker is released on this manager, so one action can free
					// several slots at once.
					mgr.Release(aobj);
				});
			});
		}
		
		/// <summary>
		/// Checks the scene for any potential problems. GUI Only.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var output = base.Validate();

			output.AddRange(ValidateField("attacker"));
			output.AddRange(ValidateField("target"));

			return output;
		}
	}
}
