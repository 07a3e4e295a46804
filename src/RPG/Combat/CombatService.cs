using UnityEngine;
using EldeVia.CAT;
using EldeVia.RPG.Stats;
using EldeVia.CAT.Values;
using EldeVia.Audio;

namespace EldeVia.RPG.Combat {
	/// <summary>
	/// This object will let you query combat for a character.
	/// </summary>
	[CATegory("Services")]
    public class CombatService : ServiceBehaviour, ICombatService {

		/// <summary>
		/// The name of the stat to use for health.
		/// </summary>
		public string healthStatName = "Health";

		/// <summary>
		/// Initialize the service instance.
		/// </summary>
		/// <param name="conductor">Conductor.</param>
		public void Initialize(Conductor conductor) {
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public Deferred Stop() {
			// A null Deferred is returned; callers must not wait on it.
			return null;
		}

		

	}
}
