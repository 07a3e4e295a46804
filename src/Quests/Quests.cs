/*
 * Two CAT conditions look up a quest by name through the quest service and report whether a named
 * step in a named stage has a particular status: one tests for Active and the other for Complete.
 * Names are resolved from StringValues against the check context. A missing service, quest, stage
 * or step gives false. Validate adds the field checks and reports an error for each name that has
 * neither a reference target nor a literal value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.Quests;

namespace EldeVia.Quests
{
	[CATegory("Condition/Quest")]
	[CATDescription(
	     summary: "Checks if a specified Step on an Active Quest is Active.",
		 parameters: new string[] {
             "questName" + ": The name of the Quest.",
			 "stageName" + ": The name of the Stage.",
			 "stepName" + ": The name of the Step."
		 }
	)]
	public class IsQuestStepActiveCondition : CATCondition
	{
		[Tooltip("The name of the Quest.")]
		public StringValue questName = new StringValue();

		[Tooltip("The name of the Stage.")]
		public StringValue stageName = new StringValue();

		[Tooltip("The name of the Step.")]
		public StringValue stepName = new StringValue();

		// The quest's own Status is not consulted, only the step's, so a step can report Active
		// while its quest is inactive.
		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			IQuestService questService = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if( questService == null ) { return Deferred.Succeed(false); }

			Quest quest = questService.GetQuest( questName.GetValue(context) );
			if( quest == null ) { return Deferred.Succeed(false); }

			string inStageName = stageName.GetValue(context);
			List<Stage> stages = quest.Stages;
			for( int i = 0; i < stages.Count; ++i ) {
				// After a stage matches but lacks the step, the loop continues, so a later stage
				// with the same name can still match.
				if( stages[i].name == inStageName ) {
					string inStepName = stepName.GetValue(context);
					List<Step> steps = stages[i].Steps;
					for( int j = 0; j < steps.Count; ++j ) {
						if( steps[j].name == inStepName ) {
							// The first step with the name decides the result.
							return Deferred.Succeed( steps[j].Status == QuestStatus.Active );
						}
					}
				}
			}

			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange( ValidateField("questName") );
			results.AddRange( ValidateField("stageName") );
			results.AddRange( ValidateField("stepName") );

			// A name may come from a reference target instead of a literal, so the error is raised
			// only when both are absent.
			if( questName.referenceTarget.type == CATargetType.None
			 && String.IsNullOrEmpty(questName.value) )
			{
				results.Add(
					ValidationResult.Error(this,
						"questName",
						"Quest Name must not be empty."
					)
				);
			}

			if( stageName.referenceTarget.type == CATargetType.None
			 && String.IsNullOrEmpty(stageName.value) )
			{
				results.Add(
					ValidationResult.Error(this,
						"stageName",
						"Stage Name must not be empty."
					)
				);
			}

			if( stepName.referenceTarget.type == CATargetType.None
			 && String.IsNullOrEmpty(stepName.value) )
			{
				results.Add(
					ValidationResult.Error(this,
						"stepName",
						"Step Name must not be empty."
					)
				);
			}

			return results;
		}
	}

	[CATegory("Condition/Quest")]
	[CATDescription(
	     summary: "Checks if a specified Step on an Active Quest has been Completed.",
		 parameters: new string[] {
             "questName" + ": The name of the Quest.",
			 "stageName" + ": The name of the Stage.",
			 "stepName" + ": The name of the Step."
		 }
	)]
	public class IsQuestStepCompletedCondition : CATCondition
	{
		[Tooltip("The name of the Quest.")]
		public StringValue questName = new StringValue();

		[Tooltip("The name of the Stage.")]
		public StringValue stageName = new StringValue();

		[Tooltip("The name of the Step.")]
		public StringValue stepName = new StringValue();

		// Same lookup as IsQuestStepActiveCondition; only the step status compared against
		// differs, being Complete here.
		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			IQuestService questService = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
			if( questService == null ) { return Deferred.Succeed(false); }

			Quest quest = questService.GetQuest( questName.GetValue(context) );
			if( quest == null ) { return Deferred.Succeed(false); }

			string inStageName = stageName.GetValue(context);
			List<Stage> stages = quest.Stages;
			for( int i = 0; i < stages.Count; ++i ) {
				if( stages[i].name == inStageName ) {
					string inStepName = stepName.GetValue(context);
					List<Step> steps = stages[i].Steps;
					for( int j = 0; j < steps.Count; ++j ) {
						if( steps[j].name == inStepName ) {
							// A step that exists but is not Complete gives false, the same result
							// as a missing step.
							return Deferred.Succeed( steps[j].Status == QuestStatus.Complete );
						}
					}
				}
			}

			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange( ValidateField("questName") );
			results.AddRange( ValidateField("stageName") );
			results.AddRange( ValidateField("stepName") );

			// As in the other condition, a reference target counts as a name even when the literal
			// value is empty.
			if( questName.referenceTarget.type == CATargetType.None
			 && String.IsNullOrEmpty(questName.value) )
			{
				results.Add(
					ValidationResult.Error(this,
						"questName",
						"Quest Name must not be empty."
					)
				);
			}

			if( stageName.referenceTarget.type == CATargetType.None
			 && String.IsNullOrEmpty(stageName.value) )
			{
				results.Add(
					ValidationResult.Error(this,
						"stageName",
						"Stage Name must not be empty."
					)
				);
			}

			if( stepName.referenceTarget.type == CATargetType.None
			 && String.IsNullOrEmpty(stepName.value) )
			{
				results.Add(
					ValidationResult.Error(this,
						"stepName",
						"Step Name must not be empty."
					)
				);
			}

			return results;
		}
	}
}
