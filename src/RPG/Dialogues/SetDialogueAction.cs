/*
 * For each target with a DialogueManager, looks up dialogueName through that manager's GetDialogue
 * and sets the result as its override. Targets without a manager are skipped, and Validate adds
 * checks for both fields.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Override the default dialogue of a target with a new one specified by name.",
    "target: The target DialogueManager to override the dialogue of.",
    "dialogueName: The name of the dialogue to set.")]
    public class SetDialogueAction : CATInstantAction
    {
        /// <summary>
        /// The target DialogueManager to override the dialogue of.
        /// </summary>
        [Tooltip("The target DialogueManager to override the dialogue of.")]
        public CATarget target;

        /// <summary>
        /// The name of the dialogue to set.
        /// </summary>
        [Tooltip("The name of the dialogue to set.")]
        public StringValue dialogueName;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, delegate (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman == null)
                {
                    return;
                }

                // The name is read again for each target, and whatever GetDialogue returns for it
                // is assigned unchanged.
                dman.OverrideDialogue = dman.GetDialogue(dialogueName.GetValue(context));
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("dialogueName"));

            return results;
        }

    }
}
