/*
 * Tracks whether a target's DialogueManager holds a dialogue with a given ID, firing true when it
 * appears and false when it goes. It is not one-shot. StartListening subscribes to
 * "OnDialogueChanged" on each target's manager, and with checkOnStart it tests each manager's
 * OverrideDialogue right away. OnDialogueChanged accepts either the new dialogue's ID or the
 * source manager's override ID. Unlike a plain warning, a missing conductor or dialogue service
 * makes StartListening return a failed deferred.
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
    /// Triggers if the target has a dialogue with the specified dialogueID.
    /// </summary>
    /// <param name="target">The Target GameObject to check the dialogue on.</param>
    /// <param name="dialogueID">The dialogueID of the dialogue you want to check and see is present.</param>
    [CATegory("Trigger/RPG/Dialogue", 0, 0, null)]
    [CATDescription(
        "Triggers if the target has a dialogue with the specified dialogueID.",
        "target: The Target GameObject to check the dialogue on.",
        "dialogueID: The dialogueID of the dialogue you want to check and see is present.")]
    public class HasDialogueTrigger : CATrigger
    {
        [Tooltip("The Target GameObject to check the dialogue on.")]
        public CATarget target;
        [Tooltip("The dialogueID of the dialogue you want to check and see is present.")]
        public StringValue dialogueID;

        private CATContext cachedContext;
        private List<EventSubscription> subscriptions;

        public override Deferred StartListening(CATContext context, CATrigger.TriggerCallback callback)
        {
            if(IsListening)
            {
                // A second call while listening only reaches the base, so managers are not
                // subscribed twice.
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            // Both are set before the lookups, so a failing lookup below still leaves them in
            // place.
            subscriptions = new List<EventSubscription>();
            cachedContext = context;

            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                // The failed deferred is returned after base.StartListening has already run.
                return Deferred.Fail(new Exception("No conductor."));
            }
            // The service only has to exist; it is not used further here.
            IDialogueService dsrv = cond.GetLocalServiceByInterface<IDialogueService>();
            if (dsrv == null)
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
                // One subscription per target that has a DialogueManager; other targets are
                // skipped.
                subscriptions.Add(dman.Subscribe("OnDialogueChanged", OnDialogueChanged));
            });
            if (checkOnStart)
            {
                // The ID is resolved once for every target in the start check.
                string dVal = dialogueID.GetValue(context);
                target.WithTargets(context, (obj) =>
                {
                    DialogueManager dman = obj.GetComponent<DialogueManager>();
                    if(dman != null)
                    {
                        // The start check looks only at OverrideDialogue and fires with just the
                        // matching object.
                        if (dman.OverrideDialogue != null
                                && dman.OverrideDialogue.dialogueID == dVal)
                        {
                            if (!triggered)
                            {
                                Fire(true, new List<GameObject>() { obj });
                            }
                        }
                    }
                });
            }
            return d;
        }

        private void OnDialogueChanged(CATEvent obj)
        {
            // The payload is cast directly, so it is expected to be a Dialogue.
            Dialogue d = (Dialogue)obj.data;
            // Fires true with every current target, not only the event's source.
            if (d.dialogueID == dialogueID.GetValue(cachedContext))
            {
                if (!triggered)
                {
                    Fire(true, target.GetTargets(cachedContext));
                }
                return;
            }
            // A matching override on the source manager also counts as having the dialogue.
            DialogueManager dman = obj.source.GetComponent<DialogueManager>();
            if (dman != null && dman.OverrideDialogue != null
                    && dman.OverrideDialogue.dialogueID == dialogueID.GetValue(cachedContext))
            {
                if (!triggered)
                {
                    Fire(true, target.GetTargets(cachedContext));
                }
                return;
            }
            // Neither matches, so a trigger that was on turns off; with ID "intro", a change to
            // "intro" fires true and a later change to "shop" without a matching override fires
            // false.
            if (triggered)
            {
                Fire(false, target.GetTargets(cachedContext));
            }
        }

        public override void StopListening()
        {
            if(!IsListening)
            {
                return;
            }
            // Unsubscribes and clears state before stopping the base.
            for (int i = 0; i < subscriptions.Count; i++)
            {
                subscriptions[i].Unsubscribe();
            }
            cachedContext = null;
            subscriptions = null;
            base.StopListening();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("dialogueID"));
            // A target of type None resolves nothing, so no manager would be subscribed.
            if(target.type == CATargetType.None)
            {
                results.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
            }
            if (!dialogueID.IsReference && string.IsNullOrEmpty(dialogueID.value))
            {
                results.Add(ValidationResult.Warning(this, "dialogueID", "dialogueID is balank, the condition will not work."));
            }
            return results;
        }
    }
}
