using System;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Loot;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>A loot table item that grants experience points.</summary>
	 */
	[CATegory("RPG/Loot")]
	public class ExperienceLootType : LootTableItem {
		[Tooltip("The Character to give the experience to (typically Owner)")]
		/** <summary>The target for the action.</summary> */
		public CATarget target;
		[Tooltip("The minimum amount of experience to grant.")]
		/** <summary>The base amount to add experience.</summary> */
		public IntegerValue minAmount;
		[Tooltip("The maximum amount of experience to grant.")]
		/** <summary>The base amount to add experience.</summary> */
		public IntegerValue maxAmount;

		/**
		 * <summary>Grants the lootable.</summary>
		 * <param name="context">The context to run with.</param>
		 * <returns>A Deferred which fires with the result when the play action is done.</returns>
		 */
		public override Deferred Grant(CATContext context) {
			//Grant experience
			target.WithTargets(context, (GameObject obj) => {
				// Targets without a ProgressionManager are skipped quietly.
				ProgressionManager manager = obj.GetComponent<ProgressionManager>();
				if(manager == null) return;
				// Unity's integer Random.Range excludes its maximum, so min 10 and max 20 give 10
				// to 19, and equal bounds always give min.
				int amount = UnityEngine.Random.Range(minAmount.GetValue(context), maxAmount.GetValue(context));
				manager.GrantExperience(context, amount);
			});

			// The experience is applied synchronously before the base grant runs, and its Deferred
			// is not waited on.
			return base.Grant(context);
		}

		/**
		 * <summary>Validates the component.</summary>
		 * <returns>A list of items to fix.</returns>
		 */
		public override List<ValidationResult> Validate() {
			// Each configurable field is checked on top of the base checks.
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("minAmount"));
			results.AddRange(ValidateField("maxAmount"));
			return results;
		}
	}
}
