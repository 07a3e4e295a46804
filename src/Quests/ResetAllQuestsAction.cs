/*
 * An instant action that forwards to the quest service's ResetAllQuests with the current context.
 * It does nothing when no quest service is registered, and it has no fields to validate.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Reset all quests to Inactive, regardless of completion state.")]
    public class ResetAllQuestsAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            service.ResetAllQuests(context);
        }
    }
}
