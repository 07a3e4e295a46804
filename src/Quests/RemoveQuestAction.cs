/*
 * An instant action that asks the quest service to remove a named quest and passes the current
 * context along.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Remove an Active Quest without completing it. The active Steps, Stage, and Quest will be set to Inactive.", "questName: the name of the quest to remove.")]
    public class RemoveQuestAction : CATInstantAction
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

            // The context reaches the service together with the resolved name, which unload and
            // reset-by-name do not pass.
            service.RemoveQuest(context, questName.GetValue(context));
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
