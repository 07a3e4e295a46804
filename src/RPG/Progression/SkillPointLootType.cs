using System;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Loot;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>A loot table item that grants skill points.</summary>
	 */
	[CATegory("RPG/Loot")]
	public class SkillPointLootType : LootTableItem {
		[Tooltip("The Character to give the points to (typically Owner)")]
		/** <summary>The target for the action.</summary> */
		public CATarget target;
		[Tooltip("The minimum number of points to grant.")]
		/** <summary>The base amount to add points.</summary> */
		public IntegerValue minPoints;
		[Tooltip("The maximum number of points to grant.")]
		/** <summary>The base amount to add points.</summary> */
		public IntegerValue maxPoints;

		/**
		 * <summary>Grants the lootable.</summary>
		 * <param name="context">The context to run with.</param>
		 * <returns>A Deferred which fires with the result when the play action is done.</returns>
		 */
		public override Deferred Grant(CATContext context) {
			//Grant Points
			target.WithTargets(context, (GameObject obj) => {
				ProgressionManager manager = obj.GetComponent<ProgressionManager>();
				if(manager == null) return;
				// The maximum is exclusive (Unity's integer Random.Range), so min 2 and max 5 give
				// 2, 3 or 4 points.
				int amount = UnityEngine.Random.Range(minPoints.GetValue(context), maxPoints.GetValue(context));
				// Points are added at once and a delayed save is queued.
				manager.GrantSkillPoints(amount);
			});

			// The base grant result is what the loot system receives.
			return base.Grant(context);
		}

		/**
		 * <summary>Validates the component.</summary>
		 * <returns>A list of items to fix.</returns>
		 */
		public override List<ValidationResult> Validate() {
			// Target and both point bounds are validated along with the base fields.
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("minPoints"));
			results.AddRange(ValidateField("maxPoints"));
			return results;
		}
	}
}
