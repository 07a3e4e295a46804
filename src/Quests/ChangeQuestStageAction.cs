/*
 * An instant action that looks up a quest by name in the local quest service and moves it to a
 * named stage. Validate requires a stage name and also a Quest component on this object or one of
 * its parents.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Changes the current stage of this quest. The previously active stage will be set to inactive. Must be used in a quest.", "stageName: the name of the stage to set active.")]
    public class ChangeQuestStageAction : CATInstantAction
    {
        [Tooltip("The name of the Quest.")]
        public StringValue questName;

        [Tooltip("The name of the stage to set active.")]
        public StringValue stageName = new StringValue();

        protected override void DoAction(CATContext context)
        {
            // If the service is missing or no quest has the given name, the action does nothing.
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            Quest quest = service.GetQuest(questName.GetValue(context));
            if(quest == null)
            {
                return;
            }

            // Both names are resolved against the context at run time, so either one can come from
            // a reference rather than a literal.
            quest.ChangeStage(stageName.GetValue(context));
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            returnVal.AddRange(ValidateField("stageName"));
            // Only an empty literal name fails this check. A stage name bound to a reference
            // target passes, whatever its literal value.
            if (stageName.referenceTarget.type == CATargetType.None &&
                string.IsNullOrEmpty(stageName.value))
            {
                returnVal.Add(ValidationResult.Error(this, "stageName", "Stage Name must not be empty."));
            }

            // The search runs up the hierarchy from this component, so the action may sit on a
            // child object of the quest.
            Quest quest = GetComponentInParent<Quest>();
            if(quest == null)
            {
                returnVal.Add(ValidationResult.Error(this, string.Empty, "Change Quest Stage Action is only valid inside a quest!"));
            }

            return returnVal;
        }
    }
}
