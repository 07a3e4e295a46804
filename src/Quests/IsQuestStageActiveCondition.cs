/*
 * A condition that resolves to true when the named quest is loaded and its current stage has the
 * given name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Condition/Quest")]
    [CATDescription("Checks if a specified Stage on a Quest is currently Active.", "questName: The name of the Quest.", "stageName: The name of the Stage.")]
    public class IsQuestStageActiveCondition : CATCondition
    {
        [Tooltip("The name of the Quest.")]
        public StringValue questName;

        [Tooltip("The name of the Stage.")]
        public StringValue stageName;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // A missing service, an unknown quest, or a quest with no current stage each resolves
            // to false.
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return Deferred.Succeed(false);
            }

            Quest quest = service.GetQuest(questName.GetValue(context));
            if(quest == null)
            {
                return Deferred.Succeed(false);
            }

            if(quest.CurrentStage == null)
            {
                return Deferred.Succeed(false);
            }
            // The string comparison is exact and case-sensitive. For example, a current stage
            // named "Start" checked against "start" gives false.
            return Deferred.Succeed((quest.CurrentStage.name == stageName.GetValue(context)));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            // Each field is validated separately, so a single condition can report two errors at
            // once.
            returnVal.AddRange(ValidateField("questName"));
            returnVal.AddRange(ValidateField("stageName"));
            // Only an empty literal name is flagged. A name bound to a reference target passes
            // this check, and the same rule applies to stageName below.
            if (questName.referenceTarget.type == CATargetType.None &&
                string.IsNullOrEmpty(questName.value))
            {
                returnVal.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }
            if (stageName.referenceTarget.type == CATargetType.None &&
                   string.IsNullOrEmpty(stageName.value))
            {
                returnVal.Add(ValidationResult.Error(this, "stageName", "Stage Name must not be empty."));
            }

            return returnVal;
        }
    }
}
