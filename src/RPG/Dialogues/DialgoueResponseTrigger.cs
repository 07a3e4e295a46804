/*
 * Fires once when a given response of a given dialogue has been chosen. The choice can be found in
 * the stored dialogue state, or seen live through an "OnDialogueResponse" event on the matching
 * dialogue. StartListening looks up the conductor and dialogue service, caches the context, and
 * can run an immediate check. It then routes the global "LoadedDialogueState" and
 * "OnDialogueShown" events into Check, which may attach CheckResponse to a shown dialogue. After a
 * match, Fire is called at most once and every subscription in subs is dropped; StopListening
 * drops whatever is left.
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
    /// Triggers when the specified response on the specified dialogue has been selected.
    /// </summary>
    /// <param name="dialogID">The dialogueID of the dialogue to check.</param>
    /// <param name="responseID">The responseID of the response inside the dialogue you're checking.</param>
    [CATegory("Trigger/RPG/Dialogue", 0, 0, null)]
    [CATDescription(
        "Triggers when the specified response on the specified dialogue has been selected.",
        "dialogID: The dialogueID of the dialogue to check.",
        "responseID: The responseID of the response inside the dialogue you're checking.")]
    public class DialgoueResponseTrigger : CATrigger
    {
        [Tooltip("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;
        [Tooltip("The responseID of the response inside the dialogue you're checking.")]
        public StringValue responseID;

        private List<EventSubscription> subs;

        private CATContext cachedContext;

        public override Deferred StartListening(CATContext context, CATrigger.TriggerCallback callback)
        {
            // A repeated call while already listening only passes through to the base, so no
            // second set of subscriptions is made.
            if(IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            // The list is created before the conductor and service checks, so StopListening can
            // still loop over it when one of the early returns below is taken.
            subs = new List<EventSubscription>();
            Conductor cond = Conductor.GetConductor();
            if(cond == null)
            {
                Debug.LogWarning("No conductor found for DialogueTrigger.", gameObject);
                // The base deferred is returned instead of a failure, so the trigger counts as
                // listening but never checks anything.
                return d;
            }
            IDialogueService dsrv = cond.GetLocalServiceByInterface<IDialogueService>();
            
            if(dsrv == null)
            {
                Debug.LogWarning("No Dialogue Service found for DialogueTrigger.", gameObject);
                return d;
            }
            // Set only after both lookups succeed; Check and CheckResponse resolve dialogueID and
            // responseID through this context.
            cachedContext = context;

            if (checkOnStart)
            {
                // A null event means only the stored state is read; no dialogue subscription can
                // be made from this call.
                Check(null);
            }
            // If the start check already fired, the global subscriptions are skipped entirely.
            if (!triggered)
            {
                // Both events run Check; an event whose data is a Dialogue with the watched ID
                // also gets a response subscription.
                subs.Add(CATEventManager.SubscribeGlobal("LoadedDialogueState", Check));
                subs.Add(CATEventManager.SubscribeGlobal("OnDialogueShown", Check));
            }

            return d;
        }

        private void Check(CATEvent evt)
        {
            // The conductor and service are looked up again on each event rather than kept from
            // StartListening.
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
            // Only a real event can carry a Dialogue; the start check passes null and goes
            // straight to the stored state.
            if(evt != null)
            {
                Dialogue dialogue = evt.data as Dialogue;
                if(dialogue != null && dialogue.dialogueID == dialogueID.GetValue(cachedContext))
                {
                    // Subscribes only to a shown dialogue whose ID is dialogueID, so the response
                    // check needs to compare only the response name.
                    subs.Add(dialogue.Subscribe("OnDialogueResponse", CheckResponse));
                }
            }

            // The stored state is read even after an event, so a response chosen earlier, for
            // example one restored with loaded state, fires without a new selection.
            DialogueState dstate = dsrv.GetDialogueState(dialogueID.GetValue(cachedContext));
            if (dstate == null)
            {
                return;
            }
            // Matching is a Contains test of the resolved responseID against the set of chosen
            // responses.
            if (dstate.ResponsesChosenState.Contains(responseID.GetValue(cachedContext)))
            {
                if (!triggered)
                {
                    // Fires with an empty object list, so no target objects are passed along.
                    Fire(true, new List<GameObject>());
                }
                // Unsubscribing everything, including any response subscription added above, stops
                // further events; the list is cleared rather than nulled, so StopListening can
                // still loop over it.
                for (int i = 0; i < subs.Count; i++)
                {
                    subs[i].Unsubscribe();
                }
                subs.Clear();
            }
        }

        /// <summary>
        /// Compares by response name only, since only the dialogue named by dialogueID is
        /// listened to.
        /// </summary>
        private void CheckResponse(CATEvent evt)
        {
            // Events whose data is not a DialogueResponse are ignored.
            DialogueResponse response = evt.data as DialogueResponse;
            if(response == null)
            {
                return;
            }
            // If the same dialogue was shown twice before a match, two of these subscriptions
            // exist; the triggered guard keeps Fire to a single call.
            if(response.name == responseID.GetValue(cachedContext))
            {
                if(!triggered)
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
        /// Does nothing unless listening; afterwards subs is null, and the next StartListening
        /// builds a fresh list.
        /// </summary>
        public override void StopListening()
        {
            if(!IsListening)
            {
                return;
            }
            base.StopListening();
            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].Unsubscribe();
            }
            subs = null;
        }

        /// <summary>
        /// Beyond ValidateField, warnings are added only when a field holds a blank literal; a
        /// field that is a reference is not checked for blankness.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("dialogueID"));
            if (!dialogueID.IsReference && string.IsNullOrEmpty(dialogueID.value))
            {
                results.Add(ValidationResult.Warning(this, "dialogueID", "dialogueID is balank, the condition will not work."));
            }
            results.AddRange(ValidateField("responseID"));
            if (!responseID.IsReference && string.IsNullOrEmpty(responseID.value))
            {
                results.Add(ValidationResult.Warning(this, "responseID", "responseID is balank, the condition will not work."));
            }
            return results;
        }
    }
}
