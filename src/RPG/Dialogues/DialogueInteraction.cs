/*
 * Interaction that talks to the resolved targets through their DialogueManager components.
 * CanInteract gathers each manager's current dialogue and allows interaction only when at least
 * one is non-null, then defers to the base check. Interact shows the dialogue on suitable targets
 * and gathers those deferreds together with the base interaction.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.RPG.Interactions;
using UnityEngine;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("RPG/Interaction", 0, 0, null)]
    public class DialogueInteraction : Interaction
    {
        public CATarget target;

        public override Deferred CanInteract(CATContext context)
        {
            // If no target has a DialogueManager, nothing is gathered, so no non-null dialogue can
            // be found and the result is false.
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, (obj) =>
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if(dman == null)
                {
                    return;
                }
                dlist.Add(dman.GetCurrentDialogue(context));
            });
            return Deferred.GatherResults(dlist).AddCallback((res, p) =>
            {
                List<object> dialogues = res as List<object>;
                bool shouldInteract = false;
                // Any single non-null result is enough; for results [null, d] the flag ends true.
                for (int i = 0; i < dialogues.Count; i++)
                {
                    if(dialogues[i] != null)
                    {
                        shouldInteract = true;
                    }
                }
                if (!shouldInteract)
                {
                    return false;
                }
                // Only when some dialogue exists is the base check's deferred returned from the
                // callback.
                return base.CanInteract(context);
            });
        }

        public override Deferred Interact(CATContext context)
        {
            List<Deferred> dlist = new List<Deferred>();
            
            target.WithTargets(context, (obj) =>
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                // Targets without a DialogueManager are skipped, as in CanInteract.
                if(dman == null || dman.OverrideDialogue != null)
                {
                    return;
                }
                // Managers with an OverrideDialogue set are also skipped here, a case CanInteract
                // does not check.
                dlist.Add(dman.ShowDialogue(context));
            });
            // The base interaction is always included, so the gathered deferred waits for it and
            // for every shown dialogue.
            dlist.Add(base.Interact(context));
            return Deferred.GatherResults(dlist);
        }
    }
}
