using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	/// <summary>
	/// Triggers when the specified Stage of a Quest becomes Complete.
	/// </summary>
	[CATDescription("Triggers when the specified Stage of a Quest becomes Active.", new string[] {
		"questName: The name of the Quest.",
		"stageName: The name of the Stage to check."
	})]
	[CATegory("Trigger/Quest")]
	public class QuestStageCompleteTrigger : CATrigger
	{
		/// <summary>
		/// The name of the Quest.
		/// </summary>
		[Tooltip("The name of the Quest.")]
		public StringValue questName;
		/// <summary>
		/// The name of the Stage to check.
		/// </summary>
		[Tooltip("The name of the Stage to check.")]
		public StringValue stageName;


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
			Quest quest = service.GetQuest(questName.GetValue(context));
			if (quest == null)
			{
				StopListening();
				return deferred;
			}
			// Stages are matched by GameObject name and the first match wins; failures stop
			// listening silently.
			string _stageName = stageName.GetValue(context);

			List<Stage> stages = quest.Stages;
			Stage stage = null;
			for (int i = 0; i < stages.Count; i++)
			{
				if (stages[i].name == _stageName)
				{
					stage = stages[i];
					break;
				}
			}
			if (stage == null)
			{
				StopListening();
				return deferred;
			}

			// With checkOnStart, a stage that is already complete fires immediately rather than
			// waiting for a change.
			if (checkOnStart && stage.Status == QuestStatus.Complete)
			{
				Fire(true, new List<GameObject>() { quest.gameObject });
			}

			subscription = stage.Subscribe("Status", delegate (CATEvent evt)
			{
				QuestStatus state = (QuestStatus)evt.data;
				Debug.Log(state);
				// Fires true once when the stage becomes Complete, and false once when it leaves
				// Complete.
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
			results.AddRange(ValidateField("stageName"));
			if (questName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(questName.value)) results.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
			if (stageName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(stageName.value)) results.Add(ValidationResult.Error(this, "stageName", "Stage Name must not be empty."));
			return results;
		}
		#endregion Validation
	}
}
