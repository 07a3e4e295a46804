/*
 * Condition that succeeds when the dialogue service has a state for the given dialogue ID whose
 * DialogueActivated flag is set. The lookup goes from Conductor to local IDialogueService to
 * DialogueState. Any missing link gives false, and the Conductor and service cases are also
 * logged. The Deferred is returned already resolved.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription ("Determines if the dialogue specified by the DialogueID has been active.", new string[] {})]
    [CATegory ("Condition/RPG/Dialogue")]
    public class HasSeenDialogueCondition : CATCondition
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

            // A null state, for an ID the service has no record of, is treated as not seen.
            DialogueState state = dsvc.GetDialogueState (dialogueID.GetValue (context));

            if (state == null)
                return Deferred.Succeed (false);

            // The flag decides the result directly, and both branches resolve immediately.
            if (state.DialogueActivated)
                return Deferred.Succeed (true);

            return Deferred.Succeed (false);
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("dialogueID"));

            // Warnings only cover blank literal IDs, since a reference's value is unknown until
            // runtime.
            if (!dialogueID.IsReference && string.IsNullOrEmpty (dialogueID.value))
                results.Add (ValidationResult.Warning (this, "dialogueID", "dialogueID is balank, the condition will not work."));

            return results;
        }
    }
}
