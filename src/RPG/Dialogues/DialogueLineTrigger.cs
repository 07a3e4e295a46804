/*
 * Fires once when a named line of a named dialogue has been seen. This can be found in the stored
 * LinesViewedState, in a shown dialogue whose current line matches, or in a later
 * "OnShowDialogueLine" event from the DialogueManager that raised an event. StartListening caches
 * the context, can run an immediate check, and routes "LoadedDialogueState" and "OnDialogueShown"
 * into Check. Check may attach CheckLine to the event source's manager. After a match, Fire runs
 * at most once and all subscriptions in subs are dropped; StopListening drops the rest.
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
    /// Triggers when the specified dialogue is currently active.
    /// </summary>
    /// <param name="dialogueID">The dialogueID of the dialogue to check.</param>
    /// <param name="lineName">The name of the line to check.</param>
    [CATegory("Trigger/RPG/Dialogue", 0, 0, null)]
    [CATDescription(
        "Triggers when the specified dialogue is currently active.",
        "dialogueID: The dialogueID of the dialogue to check.",
        "lineName: The name of the line to check.")]
    public class DialogueLineTrigger : CATrigger
    {
        [Tooltip("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;
        [Tooltip("The name of the line to check.")]
        public StringValue lineName;

        private List<EventSubscription> subs;

        private CATContext cachedContext;

        public override Deferred StartListening(CATContext context, CATrigger.TriggerCallback callback)
        {
            // Re-entry while listening only reaches the base, so subscriptions are not duplicated.
            if(IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            // Created before the lookups so StopListening can loop over it even after an early
            // return.
            subs = new List<EventSubscription>();
            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                Debug.LogWarning("No conductor found for DialogueTrigger.", gameObject);
                // A missing conductor or service is only logged; the trigger stays listening
                // without ever checking.
                return d;
            }
            IDialogueService dsrv = cond.GetLocalServiceByInterface<IDialogueService>();

            if (dsrv == null)
            {
                Debug.LogWarning("No Dialogue Service found for DialogueTrigger.", gameObject);
                return d;
            }
            // Check and CheckLine resolve dialogueID and lineName through this context.
            cachedContext = context;

            if (checkOnStart)
            {
                // With a null event only the stored state is consulted.
                Check(null);
            }
            if (!triggered)
            {
                // Added only if the start check did not already fire.
                subs.Add(CATEventManager.SubscribeGlobal("LoadedDialogueState", Check));
                subs.Add(CATEventManager.SubscribeGlobal("OnDialogueShown", Check));
            }

            return d;
        }

        private void Check(CATEvent evt)
        {
            Conductor cond = Conductor.GetConductor();
            if (cond == null)
            {
                Debug.LogWarning("No conductor found for DialogueTrigger.", gameObject);
                return;
            }
            IDialogueService dsrv = cond.GetLocalServiceByInterface<IDialogueService>();

            if (dsrv == null)
            {
                Debug.LogWarning("No Dialogue Service found for DialogueTrigger.", gameObject);
                return;
            }
            if(evt != null)
            {
                // Data that is not a Dialogue leaves this null, and the code moves on to the
                // manager subscription below.
                Dialogue dialogue = evt.data as Dialogue;
                // Both the dialogue and the line name are compared, so the same line name in
                // another dialogue does not fire.
                if(dialogue != null && dialogue.currentLine != null && dialogue.dialogueID == dialogueID.GetValue(cachedContext)
                        && dialogue.currentLine.name == lineName.GetValue(cachedContext))
                {
                    if(!triggered)
                    {
                        // The live match passes the dialogue's GameObject, whereas the
                        // stored-state path passes an empty list.
                        Fire(true, new List<GameObject>() { dialogue.gameObject });
                    }
                    for (int i = 0; i < subs.Count; i++)
                    {
                        subs[i].Unsubscribe();
                    }
                    subs.Clear();
                    // Returns here so the stored state is not read after a live match.
                    return;
                }
                // Reached for every non-matching event, including dialogues with other IDs, so
                // later lines shown by that manager go to CheckLine, which checks the dialogue ID
                // again; each such event adds another subscription.
                DialogueManager dman = evt.source.GetComponent<DialogueManager>();
                if (dman != null)
                {
                    subs.Add(dman.Subscribe("OnShowDialogueLine", CheckLine));
                }
            }

            DialogueState dstate = dsrv.GetDialogueState(dialogueID.GetValue(cachedContext));
            if (dstate == null)
            {
                return;
            }
            // LinesViewedState is tested with the resolved line name, so a line viewed earlier
            // fires right away.
            if (dstate.LinesViewedState.Contains(lineName.GetValue(cachedContext)))
            {
                if (!triggered)
                {
                    Fire(true, new List<GameObject>());
                }
                for (int i = 0; i < subs.Count; i++)
                {
                    subs[i].Unsubscribe();
                }
                subs.Clear();
            }
        }

        /// <summary>
        /// Fires when the watched manager shows a line of the dialogue named by dialogueID whose
        /// name matches; the subs null check covers an event arriving after StopListening.
        /// </summary>
        private void CheckLine(CATEvent evt)
        {
            // Events whose data is not a DialogueLine are ignored.
            DialogueLine line = evt.data as DialogueLine;
            if(line == null)
            {
                return;
            }
            // The owning dialogue is found with GetComponentInParent, so the line is expected to
            // sit under a Dialogue in the hierarchy.
            if(line.name == lineName.GetValue(cachedContext) && line.GetComponentInParent<Dialogue>().dialogueID == dialogueID.GetValue(cachedContext))
            {
                if(!triggered)
                {
                    Fire(true, new List<GameObject>());
                }
                if(subs == null)
                {
                    return;
                }
                for (int i = 0; i < subs.Count; i++)
                {
                    subs[i].Unsubscribe();
                }
                subs.Clear();
            }
        }

        public override void StopListening()
        {
            if(!IsListening)
            {
                return;
            }
            // Base first, then unsubscribing; subs is nulled, which is why CheckLine tests for
            // null.
            base.StopListening();
            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].Unsubscribe();
            }
            subs = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("dialogueID"));
            results.AddRange(ValidateField("lineName"));
            // Only dialogueID gets the blank-value warning here.
            if(!dialogueID.IsReference && string.IsNullOrEmpty(dialogueID.value))
            {
                results.Add(ValidationResult.Warning(this, "dialogueID", "dialogueID is balank, the condition will not work."));
            }
            return results;
        }
    }
}
