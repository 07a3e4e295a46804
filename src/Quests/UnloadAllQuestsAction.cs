/*
 * An instant action that calls the quest service's UnloadAllQuests without the context. It does
 * nothing when no quest service is registered, and it has no fields to validate.
 */
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.Quests
{
    [CATegory("Action/Quest")]
    [CATDescription("Unload all loaded Quests.")]
    public class UnloadAllQuestsAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            IQuestService service = Conductor.GetConductor().GetLocalServiceByInterface<IQuestService>();
            if(service == null)
            {
                return;
            }

            service.UnloadAllQuests();
        }
    }
}
