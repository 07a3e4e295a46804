/*
 * Stops each targeted ParticleSystem that is playing, and through the hooks of the base
 * CATRevertOnStopAction can restart those systems later. DoAction records each found system and
 * whether it was playing. Revert replays only the systems that were playing, and Cleanup drops
 * both lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {

	/// <summary>Stops a particle system.</summary>
	[CATegory("Action/Particle System")]
	[CATDescription("Stops the targeted particle system.",
		"target: the particle system to stop.")]
	public class StopParticleSystemAction : CATRevertOnStopAction {
		[Tooltip("The particle system to stop.")]
		public CATarget target;

		List<ParticleSystem> systems; //Which systems were successfully found on the targets.
		List<bool> originalValues; //Required in case revert on stop is true.

		protected override void DoAction(CATContext context) {
			systems = new List<ParticleSystem>();
			originalValues = new List<bool>();

			target.WithTargets(context, (obj) => {
				ParticleSystem system = obj.GetComponent<ParticleSystem>();
				if (system == null) return;

				systems.Add(system);
				originalValues.Add(system.isPlaying);
				// Systems that were already stopped are recorded too, with false, so the indexes
				// stay aligned and Revert leaves those systems stopped.
				if(system.isPlaying) system.Stop();
			});
		}
		
		protected override void Revert() {
			// Revert reads the lists that DoAction filled, so it has to run before Cleanup sets
			// them to null.
			for(int i=0;i<systems.Count;i++){
				if(originalValues[i]) systems[i].Play();
			}
		}

		protected override void Cleanup() {
			systems = null;
			originalValues = null;
		}

		public override List<ValidationResult> Validate() {
			var results = base.Validate();
			results.AddRange(ValidateField("target"));
			if(target.type == CATargetType.None) results.Add(ValidationResult.Warning(this, "target", "Target is set to None and therefore this action won't do anything."));
			return results;
		}
	}
}
