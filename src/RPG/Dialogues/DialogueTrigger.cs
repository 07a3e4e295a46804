/*
 * Fires once when a named dialogue is shown, or when its stored state says it was activated.
 * StartListening caches the context, can run an immediate check, and routes "LoadedDialogueState"
 * and "OnDialogueShown" into Check. Once fired, all subscriptions in subs are dropped;
 * StopListening unsubscribes whatever remains and nulls the list.
 */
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
    [CATegory("Trigger/RPG/Dialogue", 0, 0, null)]
    [CATDescription(
        "Triggers when the specified dialogue is currently active.",
        "dialogueID: The dialogueID of the dialogue to check.")]
    public class DialogueTrigger : CATrigger
    {
        [Tooltip("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;

        private List<EventSubscription> subs;

        private CATContext cachedContext;

        public override Deferred StartListening(CATContext context, CATrigger.TriggerCallback callback)
        {
            // A second call while listening only reaches the base, so no subscriptions are added
            // twice.
            if(IsListening)
            {
                return base.StartListening(context, callback);
            }
            Deferred d = base.StartListening(context, callback);
            // Made before the lookups so StopListening has a list to loop over even after an early
            // return.
            subs = new List<EventSubscription>();
            Conductor cond = Conductor.GetConductor();
            if(cond == null)
            {
                Debug.LogWarning("No conductor found for DialogueTrigger.", gameObject);
                // Missing conductor or service is logged, and the base deferred is still returned.
                return d;
            }
            IDialogueService dsrv = cond.GetLocalServiceByInterface<IDialogueService>();
            
            if(dsrv == null)
            {
                Debug.LogWarning("No Dialogue Service found for DialogueTrigger.", gameObject);
                return d;
            }
            cachedContext = context;

            if (checkOnStart)
            {
                // A null event sends Check straight to the stored state.
                Check(null);
            }
            if (!triggered)
            {
                // Skipped if the start check already fired.
                subs.Add(CATEventManager.SubscribeGlobal("LoadedDialogueState", Check));
                subs.Add(CATEventManager.SubscribeGlobal("OnDialogueShown", Check));
            }

            return d;
        }

        private void Check(CATEvent evt)
        {
            // Looked up on each call rather than kept from StartListening.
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
                Dialogue dialogue = evt.data as Dialogue;
                // Any Dialogue payload ends the check here: a matching ID fires with its
                // GameObject, and a different ID returns without reading the stored state.
                if(dialogue != null)
                {
                    if(dialogue.dialogueID == dialogueID.GetValue(cachedContext))
                    {
                        if (!triggered)
                        {
                            // The shown dialogue's GameObject is passed as the fired object.
                            Fire(true, new List<GameObject>() { dialogue.gameObject });
                        }
                        for (int i = 0; i < subs.Count; i++)
                        {
                            subs[i].Unsubscribe();
                        }
                        subs.Clear();
                    }
                    return;
                }
            }

            // Reached on the start check or for events whose data is not a Dialogue.
            DialogueState dstate = dsrv.GetDialogueState(dialogueID.GetValue(cachedContext));
            if (dstate == null)
            {
                return;
            }
            // The DialogueActivated flag is enough, so a dialogue activated earlier fires even if
            // it is not shown now.
            if (dstate.DialogueActivated)
            {
                if(!triggered)
                {
                    // The stored-state path fires with an empty object list.
                    Fire(true, new List<GameObject>());
                }
                // Dropping every subscription ends listening for further events; the list is
                // cleared, not nulled.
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
            // The base stops first, then every subscription is released and the list is nulled for
            // the next StartListening.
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
            // Only a blank literal is warned about; a reference value passes this test.
            if(!dialogueID.IsReference && string.IsNullOrEmpty(dialogueID.value))
            {
                results.Add(ValidationResult.Warning(this, "dialogueID", "dialogueID is balank, the condition will not work."));
            }
            return results;
        }
    }
}
