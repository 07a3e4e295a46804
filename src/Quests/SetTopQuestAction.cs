/*
 * An instant action that makes a named quest the top quest through the quest service.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Set a quest to be the top quest.", "questName: the name of the quest to make the top quest.")]
    public class SetTopQuestAction : CATInstantAction
    {
        [Tooltip("The name of the quest which will become top quest.")]
        public StringValue questName;

        protected override void DoAction(CATContext context)
        {
            // If no quest service is registered, the action does nothing.
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            // No check is made here that the quest exists or is active. Unlike the top-quest step
            // in GrantQuestAction, the name goes straight to SetTopQuest.
            service.SetTopQuest(questName.GetValue(context));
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
