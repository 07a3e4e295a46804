/*
 * Clears the accumulated lines on each target's DialogueManager. Targets without a manager are
 * skipped silently, and Validate adds a field check for targetDialogueManager.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("if a Dialogue Manager is set to Accumulate LInes, this will clear the Lines.",
    "targetDialogueManager: The character or dialogue manager to clear the accumulated lines of.")]
    public class ClearAccumulatedDialogueLinesAction : CATInstantAction
    {
        /// <summary>
        /// The character or dialogue manager to clear the accumulated lines of.
        /// </summary>
        [Tooltip("The character or dialogue manager to clear the accumulated lines of")]
        public CATarget targetDialogueManager;

        protected override void DoAction(CATContext context)
        {
            targetDialogueManager.WithTargets(context, delegate (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if(dman ==null)
                {
                    return;
                }

                // The call goes to each matching target in turn, so several managers can be
                // cleared by one action.
                dman.ClearAccumulatedLines();
            });
        }


        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("targetDialogueManager"));

            return results;
        }
    }
}
