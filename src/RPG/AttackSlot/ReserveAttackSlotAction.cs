using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot {
	
	/// <summary>
	/// CAT action to reserve an attack slot on a target for an attacker.
	/// </summary>
	[CATegory("Action/RPG/Attack Slot")]
	[CATDescription("Reserve an attack slot on a target for an attacker.",
		"attacker: the attacker(s) to reserve a slot for.",
		"target: the target(s) to reserve a slot on.",
		"storeIn: value to store the position or index of the slot.")]
	public class ReserveAttackSlotAction : CATInstantAction {
		/// <summary>
		/// the attacker that will hold the spot.
		/// </summary>
		[Tooltip("the attacker(s) to reserve a slot for.")]
		public CATarget attacker;
		/// <summary>
		/// The character to reserve an attack slot on.
		/// </summary>
		[Tooltip("the target(s) to reserve a slot on.")]
		public CATarget target;

		
		/// <summary>
		/// value to store the index or slot position
		/// </summary>
		[Tooltip("value to store the position or index of the slot.")]
		public ValueReference storeIn;

		/// <summary>
		/// Run the instant.
		/// </summary>
		protected override void DoAction(CATContext context) {
			// Every attacker reserves a slot on every target that has an AttackSlotManager;
			// targets without one are skipped.
			target.WithTargets(context, (tobj) => {
				var mgr = tobj.GetComponent<AttackSlotManager>();
				if (mgr == null) {
					return;
				}
				
				attacker.WithTargets(context, (aobj) => {
					// The reserved index is turned into a position so either form can be stored
					// below.
					var index = mgr.Reserve(aobj);
					var pos = mgr.GetSlotPosition(index);
					// Storing is optional; with no storeIn target the slot is still reserved.
					if (storeIn.target.type != CATargetType.None) {
						var val = storeIn.GetValue(context);
						// The stored form depends on the value's type: a single value is
						// overwritten, a list gets one entry per reservation, and other types
						// store nothing.
						if (val is ICATValue<Vector3>) {
							val.SetGenericValue(context, pos);
						} else if (val is ICATValue<int>) {
							val.SetGenericValue(context, index);
						} else if (val is ICATListValue<Vector3>) {
							(val as ICATListValue<Vector3>).GetValue(context).Add(pos);
						} else if (val is ICATListValue<int>) {
							(val as ICATListValue<int>).GetValue(context).Add(index);
						}
					}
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
			output.AddRange(ValidateField("storeIn"));

			return output;
		}
	}

}
