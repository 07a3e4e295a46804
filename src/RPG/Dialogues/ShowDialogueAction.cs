/*
 * Shows the dialogue of each target DialogueManager and can first swap in a named override. The
 * override is cleared again once that dialogue's deferred resolves. Run gathers every show
 * deferred and calls Stop when all have resolved, so the action runs until the last dialogue
 * finishes. Stop hides each target's dialogue with the context kept from Run.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATegory("Action/RPG/Dialogue")]
    [CATDescription("Show the dialogue for a target.",
    "target: The target Dialogue Manager to show the dialogue of.",
    "overrideDialogue: The name of a Dialogue to override the default with.",
    "revertAfterShow: If true, the overridden dialogue is reverted after being shown.")]
    public class ShowDialogueAction : CATAction
    {
        /// <summary>
        /// The target Dialogue Manager to show the dialogue of.
        /// </summary>
        [Tooltip("The target Dialogue Manager to show the dialogue of.")]
        public CATarget target;

        /// <summary>
        /// The name of a Dialogue to override the default with.
        /// </summary>
        [Tooltip("The name of a Dialogue to override the default with.")]
        public StringValue overrideDialogue;

        /// <summary>
        /// If true, the overridden dialogue is reverted after being shown.
        /// </summary>
        [Tooltip("If true, the overridden dialogue is reverted after being shown.")]
        public BoolValue revertAfterShow;

        /// <summary>
        /// Stored at the end of Run so that Stop, which takes no context, can hide the same
        /// targets.
        /// </summary>
        private CATContext cachedContext;


        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
            {
                return base.Run(context);
            }

            Deferred rd = base.Run(context);

            List<Deferred> dlist = new List<Deferred>();

            // Read once and used for every target.
            string over = overrideDialogue.GetValue(context);

            target.WithTargets(context, delegate (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman == null)
                {
                    return;
                }

                // An empty name leaves any override already on the manager as it is.
                if (!string.IsNullOrEmpty(over))
                {
                    dman.OverrideDialogue = dman.GetDialogue(over);
                }

                Deferred df = dman.ShowDialogue(context);
                dlist.Add(df);

                // Reverts only when this run set an override, so a run without a name never clears
                // one set by another action.
                if (!string.IsNullOrEmpty(over) && revertAfterShow.GetValue(context))
                {
                    df.AddCallback(delegate (object res, object[] p)
                    {
                        dman.ClearOverrideDialogue();
                        return res;
                    });
                }
            });

            Deferred.GatherResults(dlist).AddCallback(delegate (object x, object[] y)
            {
                // Ends the action once every shown dialogue has resolved.
                Stop();
                return null;
            });

            cachedContext = context;
            return rd;
        }

        public override bool Stop()
        {
            bool rs =  base.Stop();

            // A false result from the base means nothing is stopped, so hiding is skipped.
            if (!rs)
            {
                return rs;
            }

            // Hides every target, including when Stop is called from outside before the dialogues
            // finish.
            target.WithTargets(cachedContext, delegate
                (GameObject obj)
            {
                DialogueManager dman = obj.GetComponent<DialogueManager>();
                if (dman == null)
                {
                    return;
                }

                dman.HideDialogue(cachedContext);
            });

            return rs;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("overrideDialogue"));
            results.AddRange(ValidateField("revertAfterShow"));

            return results;
        }
    }
}
