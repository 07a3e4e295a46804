/*
 * Fires while a named quest is Complete. Start resolves the quest through the conductor's local
 * quest service and fires at once when checkOnStart is set and the quest is already Complete. It
 * then listens to the quest's Status events, sending the quest's GameObject as the only target.
 * StopListening removes the stored subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	/// <summary>
	/// Triggers when the specified Quest becomes Complete.
	/// </summary>
	[CATDescription("Triggers when the specified Quest becomes Complete.", new string[] {
		"questName: The name of the Quest to check."
	})]
	[CATegory("Trigger/Quest")]
	public class QuestCompleteTrigger : CATrigger
	{
		/// <summary>
		/// The name of the Quest to check.
		/// </summary>
		[Tooltip("The name of the Quest to check.")]
		public StringValue questName;

		/// <summary>
		/// Start listening.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// A repeated start returns the deferred already in use instead of subscribing twice.
			if (IsListening) return listenDeferred;
			Deferred deferred = base.StartListening(context, callback);

			IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if (service == null)
			{
				Debug.LogWarning("Couldn't find quest service.", gameObject);
				StopListening();
				return deferred;
			}
			Quest quest = service.GetQuest(questName.GetValue(context));
			if (quest == null)
			{
				Debug.LogWarning("Couldn't find quest " + questName.GetValue(context), gameObject);
				// Failed lookups stop listening and hand back the base deferred, so this trigger
				// never fires for them.
				StopListening();
				return deferred;
			}

			if (checkOnStart && quest.Status == QuestStatus.Complete)
			{
				Fire(true, new List<GameObject>() { quest.gameObject });
			}

			subscription = quest.Subscribe("Status", delegate (CATEvent evt)
			{
				QuestStatus state = (QuestStatus)evt.data;
				// The trigger fires true when the quest goes from Active to Complete. If the quest
				// later leaves Complete, it fires false once. Status events that keep the current
				// side do nothing, because of the triggered check.
				if (!triggered && state == QuestStatus.Complete)
				{
					List<GameObject> SetTargets = new List<GameObject>();
					SetTargets.Add(quest.gameObject);
					Fire(true, SetTargets);
				}
				else if (triggered && state != QuestStatus.Complete)
				{
					List<GameObject> SetTargets = new List<GameObject>();
					SetTargets.Add(quest.gameObject);
					Fire(false, SetTargets);
				}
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
			results.AddRange(ValidateField("questName"));
			// A referenced name isn't checked here, since its value is known only once a context
			// resolves it.
			if (questName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(questName.value)) results.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
			return results;
		}
		#endregion Validation
	}
}
