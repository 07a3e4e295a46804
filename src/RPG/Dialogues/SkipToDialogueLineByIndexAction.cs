/*
 * Yield action that moves each target's currently active dialogue to the line at a given index.
 * DoAction counts the targets and asks each DialogueManager for its current dialogue through a
 * Deferred, whose callback calls SkipToLine. It then yields one frame at a time until every target
 * has been accounted for, so the action finishes only after all callbacks have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using Values = EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription("Skip to a new line by index in the currently active dialogue of the target.",
        new string[] { 
            "target: The target DialogueManager to change the line of.",
            "index: The index of the line to skip to in the current dialogue."
        })]
    [CATegory("Action/RPG/Dialogue")]
    public class SkipToDialogueLineByIndexAction : CATYieldAction
    {
        [Tooltip("The target DialogueManager to change the line of.")]
        public CATarget target;

        [Tooltip("The index of the line to skip to in the current dialogue.")]
        public Values.IntegerValue index;

        protected override IEnumerator DoAction(CATContext context)
        {
            // Pending counter. Each target decrements it once: straight away when it lacks a
            // DialogueManager, or later when its dialogue callback runs.
            int targetCount = target.GetTargets (context).Count;
            target.WithTargets (context, (obj) => {
                DialogueManager manager = obj.GetComponent<DialogueManager> ();
                if (manager == null) {
                    targetCount--;
                    return;
                }
                
                // The callback may run after this loop has ended, which is why completion is
                // tracked by the counter rather than by the loop.
                manager.GetCurrentDialogue (context).AddCallback ((res,o) => {
                    Dialogue dialogue = res as Dialogue;
                    // A target with no current dialogue still decrements the counter, so it does
                    // not hold the action open.
                    if (dialogue != null)
                        dialogue.SkipToLine (context, index.GetValue (context));
                    
                    targetCount--;
                    // Returns the dialogue as this callback's resolved result.
                    return Deferred.Succeed (dialogue);
                });
            });

            // Waits one frame per iteration until all pending targets are done.
            while (targetCount > 0)
                yield return null;

            yield break;
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange (ValidateField ("target"));
            results.AddRange (ValidateField ("index"));
            return results;
        }
    }
}
