/*
 * An instant action that sets the Status of the Quest found on the context owner to Complete.
 * Validate reports an error when no Quest is found on this object or its parents.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Immediately mark this Quest as Complete. The Complete Actions from the active Steps, Stage, and Quest will be executed as well.")]
    public class CompleteQuestAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            // Looks only on context.owner itself, not on its parents. If no Quest is there, the
            // action does nothing.
            Quest quest = context.owner.GetComponent<Quest>();
            if(quest == null)
            {
                return;
            }

            quest.Status = QuestStatus.Complete;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> returnVal = base.Validate();

            // The error belongs to the whole action rather than to a field, so its field name is
            // empty.
            Quest quest = GetComponentInParent<Quest>();
            if (quest == null)
            {
                returnVal.Add(ValidationResult.Error(this, string.Empty, "Complete Quest Action is only valid inside a quest!"));
            }

            return returnVal;
        }
    }
}
