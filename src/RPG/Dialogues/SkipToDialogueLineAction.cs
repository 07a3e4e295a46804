/*
 * A yield action that finds each target's current dialogue and skips it to lineName, and finishes
 * only after every target is handled. targetCount starts at the number of targets and drops once
 * per target. A target without a DialogueManager is counted down at once, and any other target is
 * counted down when its current-dialogue lookup resolves. The coroutine polls each frame until the
 * count reaches zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Skip to a new line in the currently active dialogue of the target.",
    "target: The target DialogueManager to change the line of.",
    "lineName: The name of the line to skip to in the current dialogue.")]
    public class SkipToDialogueLineAction : CATYieldAction
    {
        /// <summary>
        /// The target DialogueManager to change the line of.
        /// </summary>
        [Tooltip("The target DialogueManager to change the line of.")]
        public CATarget target;

        /// <summary>
        /// The name of the line to skip to in the current dialogue.
        /// </summary>
        [Tooltip("The name of the line to skip to in the current dialogue.")]
        public StringValue lineName;

        protected override IEnumerator DoAction(CATContext context)
        {
            int targetCount = target.GetTargets(context).Count;

            target.WithTargets(context, delegate (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman == null)
                {
                    // For example, with 3 targets and one lacking a manager, the count is 2 after
                    // this pass and reaches 0 after both lookups resolve.
                    targetCount--;
                    return;
                }

                dman.GetCurrentDialogue(context).AddCallback(delegate (object res2, object[] o2)
                {
                    Dialogue dlg = res2 as Dialogue;
                    if (dlg != null)
                    {
                        dlg.SkipToLine(context, lineName.GetValue(context));
                    }
                    // The count drops even when there is no current dialogue.
                    targetCount--;
                    return Deferred.Succeed(dlg);
                });
            });

            // Waits one frame per pass until every lookup has resolved.
            while (targetCount > 0)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Adds field checks for target and lineName.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("lineName"));

            return results;
        }
    }
}
