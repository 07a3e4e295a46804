/*
 * Asks the dialogue service found through the Conductor to reset all dialogue state. The lookup
 * runs on every call, and a missing Conductor or service only logs an error.
 */
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Completely resets the state of all Dialogue.")]
    public class ResetDialogueAction : CATInstantAction
    {
        protected override void DoAction(CATContext context)
        {
            var con = Conductor.GetConductor();
            if(con==null)
            {
                Debug.LogError("No conductor.");
                return;
            }

            var dsvc = con.GetLocalServiceByInterface<IDialogueService>();
            if(dsvc==null)
            {
                Debug.LogError("No Dialogue Service");
                return;
            }

            dsvc.ResetDialogueState();
        }
    }
}
