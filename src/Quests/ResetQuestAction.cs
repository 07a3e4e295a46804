/*
 * An instant action that resets one quest, chosen by name, through the quest service.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Reset all progress on an Active or completed Quest.", "questName: the name of the quest to reset.")]
    public class ResetQuestAction : CATInstantAction
    {
        [Tooltip("The name of the quest to remove.")]
        public StringValue questName;

        protected override void DoAction(CATContext context)
        {
            // If no quest service is registered, the action does nothing.
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            // Only the resolved name reaches the service; the context is not passed on.
            service.ResetQuest(questName.GetValue(context));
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
