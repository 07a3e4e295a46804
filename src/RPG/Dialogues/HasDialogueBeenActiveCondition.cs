/*
 * Condition that succeeds when the dialogue service's stored state for a dialogue ID has its
 * DialogueActivated flag set. It resolves the Conductor, then the Conductor's local
 * IDialogueService, then the DialogueState. A missing Conductor, service or state gives false, and
 * the first two are also logged. The answer is returned already resolved, so callers waiting on
 * the Deferred continue immediately.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription ("Finds the dialogue with the specified DialogueID and determines it has ever been activated.", new string[] {})]
    [CATegory ("Condition/RPG/Dialogue")]
    public class HasDialogueBeenActiveCondition : CATCondition
    {
        [Tooltip ("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;

        protected override Deferred DoCheck (CATContext context, List<GameObject> newTargets)
        {
            Conductor conductor = Conductor.GetConductor ();
            if (conductor == null) {
                Debug.Log ("No conductor was found.", gameObject);
                return Deferred.Succeed (false);
            }
            IDialogueService dsvc = conductor.GetLocalServiceByInterface<IDialogueService> ();
            if (dsvc == null) {
                Debug.Log ("No Dialogue Service was found.", gameObject);
                return Deferred.Succeed (false);
            }

            // The ID is read from the context each time, so a referenced ID may select a different
            // dialogue on each check.
            DialogueState state = dsvc.GetDialogueState (dialogueID.GetValue (context));

            if (state == null)
                return Deferred.Succeed (false);

            // Only the recorded flag is consulted, so a state that exists but was never activated
            // yields false.
            if (state.DialogueActivated)
                return Deferred.Succeed (true);

            return Deferred.Succeed (false);
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("dialogueID"));

            // Blank literal IDs raise a warning; references are skipped because they resolve only
            // at runtime.
            if (!dialogueID.IsReference && string.IsNullOrEmpty (dialogueID.value))
                results.Add (ValidationResult.Warning (this, "dialogueID", "dialogueID is balank, the condition will not work."));

            return results;
        }
    }
}
