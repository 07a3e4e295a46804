/*
 * Fires each time the quest service reports that quest progress has loaded. Start needs the
 * conductor's local quest service. It fires at once when checkOnStart is set and the service has
 * already loaded, then subscribes to the global OnQuestsLoaded event. Fires send an empty target
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	/// <summary>
	/// Triggers when the Quest service finishes loading quest progress.
	/// </summary>
	[CATDescription("Triggers when the Quest service finishes loading quest progress.", new string[] { })]
	[CATegory("Trigger/Quest")]
	public class QuestsLoadedTrigger : CATrigger
	{
		/// <summary>
		/// Start listening.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening) return listenDeferred;
			Deferred deferred = base.StartListening(context, callback);

			IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if (service == null)
			{
				StopListening();
				return deferred;
			}

			if (checkOnStart && service.HasLoaded)
			{
				// This immediate fire covers loading that finished before this trigger started
				// listening.
				Fire(true, new List<GameObject>());
			}

			subscription = CATEventManager.SubscribeGlobal("OnQuestsLoaded", delegate (CATEvent evt)
			{
				// Every OnQuestsLoaded event fires true; this trigger never fires false.
				Fire(true, new List<GameObject>());
			});

			return deferred;
		}

		EventSubscription subscription;

		/// <summary>
		/// Stop listening.
		/// </summary>
		public override void StopListening()
		{
			if (!IsListening) return;
			if (subscription != null)
			{
				subscription.Unsubscribe();
			}
			base.StopListening();
		}

		#region Validation
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			// There are no fields to check beyond the base checks.
			return results;
		}
		#endregion Validation
	}
}
