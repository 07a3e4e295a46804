/*
 * A condition that reports whether a named quest is complete. For a loaded quest it checks the
 * status; otherwise it searches the service's CompletedQuests list by name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Condition/Quest")]
    [CATDescription("Checks if a specified Quest has been Completed", "questName: The name of the Quest to check.")]
    public class IsQuestCompletedCondition : CATCondition
    {
        [Tooltip("The name of the quest to check.")]
        public StringValue questName;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // A missing conductor or a missing quest service resolves to false.
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Succeed(false);
            }

            IQuestService service = conductor.GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return Deferred.Succeed(false);
            }

            Quest quest = service.GetQuest(questName.GetValue(context));
            // A quest that GetQuest cannot find still counts as complete when an entry in
            // CompletedQuests has the same name. For example, if "Intro" is not found but
            // CompletedQuests holds an entry named "Intro", the result is true.
            if (quest == null)
            {
                string name = questName.GetValue(context);
                for (int i = 0; i < service.CompletedQuests.Count; i++)
                {
                    if (service.CompletedQuests[i].name == name)
                    {
                        return Deferred.Succeed(true);
                    }
                }

                return Deferred.Succeed(false);
            }

            // A loaded quest is judged by its status alone, and CompletedQuests is not consulted.
            return Deferred.Succeed((quest.Status == QuestStatus.Complete));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            returnVal.AddRange(ValidateField("questName"));
            // Only an empty literal name is flagged. A name bound to a reference target passes
            // this check.
            if (questName.referenceTarget.type == CATargetType.None &&
                string.IsNullOrEmpty(questName.value))
            {
                returnVal.Add(ValidationResult.Error(this, "questName", "Quest Name must not be empty."));
            }

            return returnVal;
        }
    }
}
