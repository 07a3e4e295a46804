using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    /// <summary>
    /// Handles input for a dialogue. Depends on a StateMachine, which sends the mouse events.
    /// </summary>
    public class DialogueInteractionBehavior : CATAction
    {
        /// <summary>
        /// The object must carry a StateMachine; a DialogueManager is added when missing.
        /// </summary>
        public CATarget target;

        readonly List<EventSubscription> subscriptions = new List<EventSubscription>();

        /// <summary>
        /// Every subscription made across all targets is held, and all of them are
        /// removed by Stop.
        /// </summary>
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }

            Deferred d = base.Run(context);


            target.WithTargets(context, delegate (GameObject obj)
            {
                StateMachine mgr = obj.GetComponent<StateMachine>();
                if (mgr == null)
                {
                    return;
                }

                DialogueManager dman = obj.GetOrAddComponent<DialogueManager>();
                // Each mouse release shows the dialogue, using the context captured at Run.
                subscriptions.Add(mgr.Subscribe("MouseUp", delegate (CATEvent eobj)
                {
                    dman.ShowDialogue(context);
                }));
            });
            return d;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return base.Stop();
            }

            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }
            subscriptions.Clear();

            return base.Stop();
        }
    }
}
