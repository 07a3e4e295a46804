using System;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Loot;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>A loot table item that grants levels.</summary>
	 */
	[CATegory("RPG/Loot")]
	public class LevelLootType : LootTableItem {
		[Tooltip("The Character to give the levels to (typically Owner)")]
		/** <summary>The target for the action.</summary> */
		public CATarget target;
		[Tooltip("The minimum number of levels to grant.")]
		/** <summary>The base amount to add levels.</summary> */
		public IntegerValue minLevels;
		[Tooltip("The maximum number of levels to grant.")]
		/** <summary>The base amount to add levels.</summary> */
		public IntegerValue maxLevels;

		/**
		 * <summary>Grants the lootable.</summary>
		 * <param name="context">The context to run with.</param>
		 * <returns>A Deferred which fires with the result when the play action is done.</returns>
		 */
		public override Deferred Grant(CATContext context) {
			//Grant levels
			target.WithTargets(context, (GameObject obj) => {
				ProgressionManager manager = obj.GetComponent<ProgressionManager>();
				if(manager == null) return;
				// The maximum is granted too (Unity's integer Random.Range excludes its second
				// bound), so min 1 and max 3 grant 1 to 3 levels.
				int amount = UnityEngine.Random.Range(minLevels.GetValue(context), maxLevels.GetValue(context) + 1);
				// GrantLevels stops at the table's last entry, so an excess roll is dropped.
				manager.GrantLevels(context, amount);
			});

			// The level grant is started but not chained into the returned Deferred.
			return base.Grant(context);
		}

		/**
		 * <summary>Validates the component.</summary>
		 * <returns>A list of items to fix.</returns>
		 */
		public override List<ValidationResult> Validate() {
			// Target and both level bounds are validated along with the base fields.
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("minLevels"));
			results.AddRange(ValidateField("maxLevels"));
			return results;
		}
	}
}
