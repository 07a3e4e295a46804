/*
 * Hides dialogue on each target. A DialogueManager on the target gets HideDialogue and a Dialogue
 * gets Hide; an object with both gets both calls, and one with neither is ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Can be pointed at either a Dialogue Manager or a Dialogue and will hide either.",
    "target: The Dialogue Manager or Dialogue to hide.")]
    public class HideDialogueAction : CATInstantAction
    {
        /// <summary>
        /// The Dialogue Manager or Dialogue to hide.
        /// </summary>
        [Tooltip("The Dialogue Manager or Dialogue to hide.")]
        public CATarget target;

        protected override void DoAction(CATContext context)
        {
            target.WithTargets(context, delegate (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman != null)
                {
                    dman.HideDialogue(context);
                }

                // Not an else branch, so an object with a manager and a dialogue is hidden both
                // ways.
                Dialogue dlg = obj.GetComponent<Dialogue>();
                if (dlg != null)
                {
                    dlg.Hide(context);
                }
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
