using System;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>A Stat based on Experience that accumulates over time.</summary>
	 */
	[CATegory("Custom/RPG/Stats")]
	public class ExperienceStat : Stat {
		private ProgressionManager manager;

		private void Start() {
			// The manager is looked up once at start, so moving the stat under a different manager
			// later is not followed.
			manager = GetComponentInParent<ProgressionManager>();
			if(manager == null) {
				Debug.LogWarning("Using Leveled Stat a Progression Manager!", this.gameObject);
				return;
			}

			CATContext context = new CATContext(manager.gameObject);
			// Listening to the manager's local event keeps the stat updated for any object, not
			// only the player.
			manager.Subscribe("ExperiencePointsChanged", (evt) => {
				MarkChanged(context);
			});
		}

		/**
		 * <summary>Gets the value of the stat.</summary>
		 * <param name="context">The context to evaluate with.</param>
		 * <returns>The value of the stat.</returns>
		 */
		public override float GetValue(CATContext context) {
			// The base value is the raw experience total, with modifiers applied on top. It needs
			// the manager found in Start.
			return ApplyModifiers(context, Convert.ToSingle(manager.experience));
		}

		/**
		 * <summary>Sets the value of the stat.</summary>
		 * <param name="context">The context to evaluate with.</param>
		 * <param name="val">The value to set to.</param>
		 */
		public override void SetValue(CATContext context, float val) {}
	}
}
