/*
 * Condition that succeeds when a named line of a dialogue appears in that dialogue state's
 * LinesViewedState. It resolves the Conductor, its local IDialogueService and the DialogueState
 * for the dialogue ID in turn, returning false at the first missing link. Only then does it read
 * the line name and test membership. Validate warns separately for a blank literal dialogue ID and
 * a blank literal line name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription ("Determines if the dialogue line specified by the DialogueID and line name has been active.", new string[] {})]
    [CATegory ("Condition/RPG/Dialogue")]
    public class HasSeenDialogueLineCondition : CATCondition
    {
        [Tooltip ("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;
        // Name of the line to look for, matched against the entries in LinesViewedState.
        public StringValue lineName;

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

            DialogueState state = dsvc.GetDialogueState (dialogueID.GetValue (context));

            // With no state for this dialogue, no line of it can have been viewed.
            if (state == null)
                return Deferred.Succeed (false);

            // The line name is resolved only after the state lookup succeeds, so it is never
            // evaluated for unknown dialogues.
            string ln = lineName.GetValue (context);

            if (state.LinesViewedState.Contains (ln))
                return Deferred.Succeed (true);

            return Deferred.Succeed (false);
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("dialogueID"));

            if (!dialogueID.IsReference && string.IsNullOrEmpty (dialogueID.value))
                results.Add (ValidationResult.Warning (this, "dialogueID", "dialogueID is balank, the condition will not work."));

            // The line name is validated after the dialogue ID, so its results follow the ID's
            // results in the returned list.
            results.AddRange (ValidateField ("lineName"));

            if (!lineName.IsReference && string.IsNullOrEmpty (lineName.value))
                results.Add (ValidationResult.Warning (this, "lineName", "lineName is balank, the condition will not work."));

            return results;
        }
    }
}
