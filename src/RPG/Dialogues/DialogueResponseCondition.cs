/*
 * Condition that succeeds when the dialogue service records a given response as chosen within a
 * given dialogue. DoCheck finds the Conductor, asks it for the local IDialogueService, reads that
 * dialogue's DialogueState and tests its ResponsesChosenState for the response ID. Every failed
 * lookup resolves to false rather than raising an error. The result is returned already resolved
 * through Deferred.Succeed, so the check completes synchronously. Validate adds editor warnings
 * for blank literal IDs.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription ("Finds the dialogue with the specified DialogueID and determines if the response with the specified ResponseID has been selected "
        + " by the player.", new string[] {})]
    [CATegory ("Condition/RPG/Dialogue")]
    public class DialogueResponseCondition : CATCondition
    {
        [Tooltip ("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;

        [Tooltip ("The responseID of the response inside the dialogue you're checking.")]
        public StringValue responseID;

        protected override Deferred DoCheck (CATContext context, List<GameObject> newTargets)
        {
            // A missing Conductor or service is logged with this object as context and treated as
            // a false result.
            Conductor conductor = Conductor.GetConductor ();
            if (conductor == null) {
                Debug.Log ("No conductor was found.", gameObject);
                return Deferred.Succeed (false);
            }
            IDialogueService dsvc = conductor.GetLocalServiceByInterface<IDialogueService> ();
            if (dsvc == null) {
                Debug.Log ("No dialogue service was found.", gameObject);
                return Deferred.Succeed (false);
            }

            // Both IDs are read from the context on each check, so referenced values can change
            // between checks.
            DialogueState state = dsvc.GetDialogueState (dialogueID.GetValue (context));

            // A null state means the service has no record for this dialogue, so no response in it
            // can count as chosen.
            if (state == null)
                return Deferred.Succeed (false);

            if (state.ResponsesChosenState.Contains (responseID.GetValue (context)))
                return Deferred.Succeed (true);

            return Deferred.Succeed (false);
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("dialogueID"));
            results.AddRange (ValidateField ("responseID"));

            // A referenced ID is not checked here because its value is only known at runtime.
            if (!dialogueID.IsReference && string.IsNullOrEmpty (dialogueID.value))
                results.Add (ValidationResult.Warning (this, "dialogueID", "dialogueID is balank, the condition will not work."));

            if (!responseID.IsReference && string.IsNullOrEmpty (responseID.value))
                results.Add (ValidationResult.Warning (this, "responseID", "responseID is blank, the condition will not work."));

            return results;
        }
    }
}
