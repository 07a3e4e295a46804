/*
 * A condition that finds a stage by name among a loaded quest's stages and reports whether that
 * stage's status is Complete. It searches every stage, not just the current one, so a stage the
 * quest has already moved past can still count.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Condition/Quest")]
    [CATDescription("Checks if a specified stage on an Active Quest has been Completed.", "questName: The name of the Quest.", "stageName: The name of the Stage.")]
    public class IsQuestStageCompletedCondition : CATCondition
    {
        [Tooltip("The name of the Quest.")]
        public StringValue questName;

        [Tooltip("The name of the Stage.")]
        public StringValue stageName;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // A missing service or an unknown quest resolves to false.
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return Deferred.Succeed(false);
            }

            Quest quest = service.GetQuest(questName.GetValue(context));
            if (quest == null)
            {
                return Deferred.Succeed(false);
            }

            // Searches the stages in list order, and when names repeat only the first match
            // decides. For example, with stages A (Complete) and B (Active), asking for A gives
            // true, for B false, and for C false.
            string stage = stageName.GetValue(context);
            List<Stage> stages = quest.Stages;
            for(int i = 0; i < stages.Count; i++)
            {
                if(stages[i].name == stage)
                {
                    return Deferred.Succeed((stages[i].Status == QuestStatus.Complete));
                }
            }
            return Deferred.Succeed(false);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            returnVal.AddRange(ValidateField("questName"));
            // Each field is validated separately, so a single condition can report two errors at
            // once.
            returnVal.AddRange(ValidateField("stageName"));
            // Only an empty literal name is flagged. A name bound to a reference target passes,
            // and the same rule applies to stageName below.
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
