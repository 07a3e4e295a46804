/*
 * While running, listens for button events on each target that has a DataBindBase and selects the
 * DialogueResponse on the object bound to it. Run builds a fresh subscription list and adds
 * UIButtonEvents to a target when it is missing. Stop unsubscribes everything and drops the list.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Waits for a button press on the target and then marks it as the selected Dailogue Response assuming it has a Response databound to it.",
    "target: The dialogue response button to monitor.")]
    public class DialogueResponseBehavior : CATAction
    {
        /// <summary>
        /// The dialogue response button to monitor.
        /// </summary>
        [Tooltip("The dialogue response button to monitor.")]
        public CATarget target;

        /// <summary>
        /// Null before the first Run and after each Stop, which is why Stop checks it.
        /// </summary>
        List<EventSubscription> subscriptions;

        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }

            Deferred d = base.Run(context);
            subscriptions = new List<EventSubscription>();
            target.WithTargets(context, delegate (GameObject obj)
            {
                DataBindBase databind = obj.GetComponent<DataBindBase>();
                if (databind == null)
                {
                    return;
                }

                // Targets without a DataBindBase were skipped above, so they get no button
                // component.
                UIButtonEvents cam = obj.GetOrAddComponent<UIButtonEvents>();
                subscriptions.Add(cam.Subscribe("UIButtonEvent", delegate (CATEvent evt)
                {
                    // The binding is read when the event arrives, so rebinding the button changes
                    // which response a press selects.
                    GameObject bind = databind.Binding;
                    if (bind == null)
                    {
                        return;
                    }

                    DialogueResponse dr = bind.GetComponent<DialogueResponse>();
                    if (dr == null)
                    {
                        return;
                    }

                    // A press does nothing when the binding is empty or the bound object has no
                    // DialogueResponse.
                    dr.Select();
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

            // Guards the case where the list is null when Stop runs.
            if (subscriptions != null)
            {
                for (int i = 0; i < subscriptions.Count; i++)
                {
                    subscriptions[i].Unsubscribe();
                }
                subscriptions = null;
            }
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));

            return results;
        }
    }
}
