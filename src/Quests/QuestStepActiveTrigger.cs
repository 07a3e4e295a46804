/*
 * Fires while one named step is Active. Start resolves the quest through the local quest service,
 * then searches its stages for the named stage and, inside it, the named step, matching by
 * GameObject name. It fires at once when checkOnStart is set and the step is already Active, then
 * subscribes to the step's Status events. The quest's GameObject is the target. StopListening
 * removes the stored subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
	/// <summary>
	/// Triggers when the specified Step of a Quest becomes Active.
	/// </summary>
	[CATDescription("Triggers when the specified Step of a Quest becomes Active.", new string[] {
		"questName: The name of the Quest.",
		"stageName: The name of the Stage.",
		"stepName: The name of the Step to check."
	})]
	[CATegory("Trigger/Quest")]
	public class QuestStepActiveTrigger : CATrigger
	{
		/// <summary>
		/// The name of the Quest.
		/// </summary>
		[Tooltip("The name of the Quest.")]
		public StringValue questName;
		/// <summary>
		/// The name of the Stage.
		/// </summary>
		[Tooltip("The name of the Stage.")]
		public StringValue stageName;
		/// <summary>
		/// The name of the Step to check.
		/// </summary>
		[Tooltip("The name of the Step to check.")]
		public StringValue stepName;


		/// <summary>
		/// Start listening.
		/// </summary>
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			// A start while already listening returns the existing deferred unchanged.
			if (IsListening) return listenDeferred;
			Deferred deferred = base.StartListening(context, callback);

			IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if (service == null)
			{
				// A missing service or quest stops listening again without any log.
				StopListening();
				return deferred;
			}
			Quest quest = service.GetQuest(questName.GetValue(context));
			if (quest == null)
			{
				StopListening();
				return deferred;
			}
			string _stageName = stageName.GetValue(context);

			List<Stage> stages = quest.Stages;
			Step step = null;
			for (int i = 0; i < stages.Count; i++)
			{
				// Stages whose name differs are skipped without resolving stepName.
				if (stages[i].name == _stageName)
				{
					// The step name is resolved anew for each stage whose name matches.
					string _stepName = stepName.GetValue(context);
					List<Step> steps = stages[i].Steps;
					for (int j = 0; j < steps.Count; j++)
					{
						if (steps[j].name == _stepName)
						{
							step = steps[j];
							break;
						}
					}
					// The outer loop ends only when the step was found. If the first stage with
					// this name lacks the step, a later stage with the same name is still
					// searched. For example, with two stages named A and the step only in the
					// second, the step from the second stage is used.
					if (step != null) break;
				}
			}
			if (step == null)
			{
				// Reached when no matching stage holds the step, or when no stage matches at all.
				StopListening();
				return deferred;
			}

			// With checkOnStart, a step that is already active fires immediately rather than
			// waiting for a change.
			if (checkOnStart && step.Status == QuestStatus.Active)
			{
				Fire(true, new List<GameObject>() { quest.gameObject });
			}

			subscription = step.Subscribe("Status", delegate (CATEvent evt)
			{
				QuestStatus state = (QuestStatus)evt.data;
				// Uses the same edge logic as the quest triggers. Entering Active while
				// untriggered fires true, and leaving Active while triggered fires false. Repeated
				// events on the same side are ignored.
				if (!triggered && state == QuestStatus.Active)
				{
					List<GameObject> SetTargets = new List<GameObject>();
					SetTargets.Add(quest.gameObject);
					Fire(true, SetTargets);
				}
				else if (triggered && state != QuestStatus.Active)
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
			results.AddRange(ValidateField("stepName"));
			if (questName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(questName.value)) results.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
			if (stageName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(stageName.value)) results.Add(ValidationResult.Error(this, "stageName", "Stage Name must not be empty."));
			// Only literal names are required to be non-empty; referenced names are resolved at
			// run time.
			if (stepName.referenceTarget.type == CATargetType.None && string.IsNullOrEmpty(stepName.value)) results.Add(ValidationResult.Error(this, "stepName", "Step Name must not be empty."));
			return results;
		}
		#endregion Validation
	}
}
