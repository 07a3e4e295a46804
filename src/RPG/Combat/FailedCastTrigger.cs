using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Abilities;
using UnityEngine;

namespace EldeVia.RPG.Combat {
	/// <summary>
	/// Trigger for when an ability fails.
	/// </summary>
	[CATegory("Trigger/RPG/Abilities")]
	[CATDescription("Listens on a caster for when an ability fails.",
		"target: The target caster(s).")]
	public class FailedCastTrigger : CATrigger {
		#region Fields

		/// <summary>
		/// The target caster(s).
		/// </summary>
		[Tooltip("The target caster(s).")]
		public CATarget target;

		private List<EventSubscription> subs;

		#endregion

		#region CAT Properties

		/// <summary>
		/// The type of trigger.
		/// </summary>
		public override CATriggerType TriggerType { get { return CATriggerType.FiresOnOnly; } }
		
		#endregion

		#region CAT Methods

		/// <summary>
		/// Starts listening on the target.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback) {
			// A second call while already listening only goes to the base, so no duplicate
			// subscriptions are added.
			if (IsListening) {
				return base.StartListening(context, callback);
			}

			var deferred = base.StartListening(context, callback);

			// Holds every subscription made below so StopListening can remove them all.
			subs = new List<EventSubscription>();

			target.WithTargets(context, obj => {
				var abilityManager = obj.GetComponent<AbilityManager>();
				// Targets without an AbilityManager are skipped and never fire.
				if (abilityManager == null) {
					return;
				}

				subs.Add(abilityManager.Subscribe("OnCastFailed", evt => {
					// The fired object is the event source, unlike the cast trigger, which fires
					// with the ability's object.
					Fire(true, new List<GameObject> { evt.source });
				}));
			});

			return deferred;
		}

		/// <summary>
		/// Stops listening on the target.
		/// </summary>
		public override void StopListening() {
			// Guards against unsubscribing twice, since subs is null after the first stop.
			if (!IsListening) {
				return;
			}

			for (int i = 0; i < subs.Count; i++) {
				subs[i].Unsubscribe();
			}

			subs = null;

			base.StopListening();
		}
		
		/// <summary>
		/// Checks the scene for any potential problems. GUI Only.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var output = base.Validate();

			output.AddRange(ValidateField("target"));

			return output;
		}

		#endregion
	}
}
