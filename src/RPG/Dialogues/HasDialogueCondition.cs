/*
 * Condition that checks its targets for a DialogueManager whose OverrideDialogue carries the given
 * dialogue ID. DoCheck visits each target, counting all of them in total and the matching ones in
 * count, then passes both to EvaluationUtilities.Evaluate with the chosen requirement. It reads
 * components on the targets directly and needs no Conductor or dialogue service.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription ("Determines if the Target has a dialogue with the specified DialogueID on it.", new string[] {})]
    [CATegory ("Condition/RPG/Dialogue")]
    public class HasDialogueCondition : CATCondition
    {
        [Tooltip ("The Target GameObject to check the active state of.")]
        public CATarget target;
        [Tooltip ("The dialogueID of the dialogue to check.")]
        public StringValue dialogueID;

        // Decides how count and total combine into the result; defaults to Any.
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck (CATContext context, List<GameObject> newTargets)
        {
            int count = 0;
            int total = 0;
            target.WithTargets (context, (obj) => {
                // Targets without a DialogueManager still add to total, which changes what
                // Evaluate sees. For example, two targets with one match give count 1 of total 2.
                total++;

                DialogueManager manager = obj.GetComponent<DialogueManager> ();
                if (manager == null) {
                    return;
                }

                // Only the override dialogue is compared, and the ID is resolved once per target
                // inside the loop.
                if (manager.OverrideDialogue != null && manager.OverrideDialogue.dialogueID == dialogueID.GetValue (context)) {
                    count++;
                }
            });

            return Deferred.Succeed (EvaluationUtilities.Evaluate (evaluationRequirement, count, total));
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("dialogueID"));

            if (target.type == CATargetType.None)
                results.Add (ValidationResult.Warning (this, "target", "No target is specified, nothing will happen."));

            if (!dialogueID.IsReference && string.IsNullOrEmpty (dialogueID.value))
                results.Add (ValidationResult.Warning (this, "dialogueID", "dialogueID is balank, the condition will not work."));

            return results;
        }
    }
}
