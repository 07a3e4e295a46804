/*
 * Reports whether any target is in a dialogue, per target DialogueManager. A shown dialogue fires
 * true with that object, and a hidden one fires false. A stored NPC dialogue state for the
 * manager's name, whether found at load time or at start, also fires true. A missing conductor or
 * dialogue service returns a failed deferred.
 */
using System;
using System.Collections.Generic;
using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Dialogues
{
    /// <summary>
    /// Triggers whenever the target has any dialogue attached to it active.
    /// </summary>
    /// <param name="target">The Target GameObject to check the active state of.</param>
    [CATegory("Trigger/RPG/Dialogue", 0, 0, null)]
    [CATDescription(
        "Triggers whenever the target has any dialogue attached to it active.",
        "target: The Target GameObject to check the active state of.")]
    public class SpeakWithTrigger : CATrigger
    {
        [Tooltip("The Target GameObject to check the active state of.")]
        public CATarget target;

        private List<EventSubscription> subscriptions;

        public override Deferred StartListening(CATContext context, CATrigger.TriggerCallback callback)
        {
            if (IsListening)
            {
                // Re-entry while listening only reaches the base, so targets are not subscribed
                // twice.
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            subscriptions = new List<EventSubscription>();
            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                // The failure is returned after base.StartListening has already run.
                return Deferred.Fail(new Exception("No conductor."));
            }
            IDialogueService dsvc = cond.GetLocalServiceByInterface<IDialogueService>();
            if(dsvc == null)
            {
                return Deferred.Fail(new Exception("No dialogue service."));
            }

            target.WithTargets(context, (obj) =>
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman == null)
                {
                    return;
                }
                // The triggered flag is shared by all targets: if A is shown it fires true, B
                // shown then fires nothing, and A hidden fires false while B is still shown.
                subscriptions.Add(dman.Subscribe("OnDialogueShown", (ev) =>
                {
                    if (!triggered)
                    {
                        Fire(true, new List<GameObject>() { obj });
                    }
                }));
                subscriptions.Add(dman.Subscribe("OnDialogueHidden", (ev) =>
                {
                    if (triggered)
                    {
                        Fire(false, new List<GameObject>() { obj });
                    }
                }));
                // One global subscription is added per target manager, each looking up state by
                // that manager's name.
                subscriptions.Add(CATEventManager.SubscribeGlobal("LoadedNPCDialogueState", (evt) =>
                {
                    NPCDialogueState nstate = dsvc.GetNPCDialogueState(dman.name);
                    if(nstate != null)
                    {
                        if(!triggered)
                        {
                            Fire(true, new List<GameObject>() { obj });
                        }
                    }
                }));

                // Runs inside the per-target callback, after that target's subscriptions are in
                // place.
                if(checkOnStart)
                {
                    NPCDialogueState nstate = dsvc.GetNPCDialogueState(dman.name);
                    if (nstate != null)
                    {
                        if (!triggered)
                        {
                            Fire(true, new List<GameObject>() { obj });
                        }
                    }
                }
            });
            return d;
        }

        public override void StopListening()
        {
            if (!IsListening)
            {
                return;
            }
            // Unsubscribes every manager and global subscription before stopping the base.
            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }
            subscriptions = null;
            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            // A target of type None resolves nothing, so no events would be watched.
            if (target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }
            return results;
        }
    }
}
