/*
 * An instant action that unloads a named quest through the quest service. When inactiveOnly is on,
 * an Active quest is skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Unload a loaded Quest.", "questName: the name of the quest to unload.", "inactiveOnly: If set, the quest will only be removed if it is inactive.")]
    public class UnloadQuestAction : CATInstantAction
    {
        [Tooltip("The name of the quest to remove.")]
        public StringValue questName;

        [Tooltip("If set, the quest will only be removed if it is inactive.")]
        public BoolValue inactiveOnly;

        protected override void DoAction(CATContext context)
        {
            // If no quest service is registered, the action does nothing.
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            // With inactiveOnly on, only a quest whose status is Active is kept. Any other status,
            // or a name that GetQuest cannot find, still reaches UnloadQuest; for example, a
            // Complete quest is unloaded.
            if (inactiveOnly.GetValue(context))
            {
                Quest quest = service.GetQuest(questName.GetValue(context));
                if(quest != null && quest.Status == QuestStatus.Active)
                {
                    return;
                }
            }
            // The name is resolved again here rather than reused from the check above.
            service.UnloadQuest(questName.GetValue(context));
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
