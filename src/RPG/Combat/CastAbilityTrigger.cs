using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Abilities;
using UnityEngine;

namespace EldeVia.RPG.Combat {
	/// <summary>
	/// Trigger for when an ability is cast.
	/// </summary>
	[CATegory("Trigger/RPG/Abilities")]
	[CATDescription("Listens on a caster for when an ability is cast.",
		"target: The target caster(s).",
		"abilityName: The ability to check for. Empty to trigger on all abilities.")]
	public class CastAbilityTrigger : CATrigger {
		#region Fields

		/// <summary>
		/// The target caster(s).
		/// </summary>
		[Tooltip("The target caster(s).")]
		public CATarget target;

		/// <summary>
		/// The ability to check for. Empty to trigger on all abilities.
		/// </summary>
		[Tooltip("The ability to check for. Empty to trigger on all abilities.")]
		public StringValue abilityName;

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
			// subscriptions are added and the existing list is kept.
			if (IsListening) {
				return base.StartListening(context, callback);
			}

			var deferred = base.StartListening(context, callback);

			// One subscription per caster with an AbilityManager; StopListening walks this list to
			// unsubscribe each one.
			subs = new List<EventSubscription>();

			target.WithTargets(context, obj => {
				var abilityManager = obj.GetComponent<AbilityManager>();
				// Targets without an AbilityManager are skipped silently, so a target with none of
				// them never fires.
				if (abilityManager == null) {
					return;
				}

				subs.Add(abilityManager.Subscribe("OnCast", evt => {
					// The name is read when the event arrives, not at subscribe time, so changes
					// to the value between casts are honoured.
					var targetAbilityName = abilityName.GetValue(context);
					var ability = evt.data as Ability;
					// An empty name matches every ability; otherwise the cast ability's object
					// name must equal it exactly.
					if (targetAbilityName == string.Empty || targetAbilityName == ability.name) {
						Fire(true, new List<GameObject> { ability.gameObject });
					}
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

			// Dropping the list here pairs with the new list made in StartListening.
			subs = null;

			base.StopListening();
		}
		
		/// <summary>
		/// Checks the scene for any potential problems. GUI Only.
		/// </summary>
		public override List<ValidationResult> Validate() {
			var output = base.Validate();

			output.AddRange(ValidateField("target"));
			output.AddRange(ValidateField("abilityName"));

			return output;
		}

		#endregion
	}
}
