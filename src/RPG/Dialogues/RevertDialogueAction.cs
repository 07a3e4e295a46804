/*
 * Clears the override on each target's DialogueManager so it goes back to its default dialogue.
 * Targets without a manager are skipped, and Validate adds a check for target.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Reverts a previously overridden dialogue back to the default.",
    "target: The DialogueManager to revert the overridden dialogue of.")]
    public class RevertDialogueAction : CATInstantAction
    {
        /// <summary>
        /// The DialogueManager to reset the overridden dialogue of.
        /// </summary>
        [Tooltip("The DialogueManager to reset the overridden dialogue of.")]
        public CATarget target;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, delegate (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman == null)
                {
                    return;
                }

                // Calls ClearOverrideDialogue on every target that has a manager.
                dman.ClearOverrideDialogue();
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));

            return results;
        }
    }
}
