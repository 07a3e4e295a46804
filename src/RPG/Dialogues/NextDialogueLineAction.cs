/*
 * Advances the dialogue service's active dialogue. Sequential dialogues move to the next line and
 * any other playback type is hidden. The service is looked up at Start and stored in a static
 * field that all instances share.
 */
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Moves the currently active dialogue to the next line.")]
    public class NextDialogueLineAction : CATInstantAction
    {
        static IDialogueService dsvc;

        private void Start()
        {
            dsvc = dsvc ?? Conductor.GetConductor().GetLocalServiceByInterface<IDialogueService>();
        }

        protected override void DoAction(CATContext context)
        {
            // A missing service throws, while a missing active dialogue only logs a warning.
            if(dsvc==null)
            {
                throw new System.Exception("No Dialogue Service found in Conductor.");
            }

            Dialogue d = dsvc.ActiveDialogue;
            if(d== null)
            {
                Debug.LogWarning("Attempted to move to next dialogue line, but no dialogue is active.");
                return;
            }

            if(d.playbackType != DialogPlaybackType.Sequential)
            {
                d.Hide(context);
            }
            else
            {
                d.MoveNext(context);
            }
        }
    }
}
