/*
 * Sets the interactable flag on each target's Selectable and Canvas Group and can put the earlier
 * values back. DoAction fills two maps with the values it replaces, Revert writes them back, and
 * Cleanup sets both maps to null. Revert therefore relies on a DoAction having run and on Cleanup
 * not having run since.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Sets whether a control can be interacted with.",

        "target: The control to change.",
        "isInteractable: Whether to set it interactable or not.",
        "revertOnStop: Whether to revert this action when it is stopped.")]
    public class SetInteractableAction : CATRevertOnStopAction
    {
        [Tooltip("The control to change.")]
        public CATarget target;

        [Tooltip("Whether to set it interactable or not.")]
        public Values.BoolValue isInteractable;

        private Dictionary<Selectable, bool> selectableTargets;
        private Dictionary<CanvasGroup, bool> cgTargets;

        protected override void DoAction(CATContext context)
        {
            selectableTargets = new Dictionary<Selectable, bool>();
            cgTargets = new Dictionary<CanvasGroup, bool>();

            target.WithTargets(context, (obj) =>
            {
                Selectable selectable = obj.GetComponent<Selectable>();
                // An object can have both components, and each one found is changed and recorded
                // in its own map.
                CanvasGroup cg = obj.GetComponent<CanvasGroup>();

                if (selectable != null)
                {
                    // The old value is stored before the new one is set, so Revert returns the
                    // state from before this run.
                    selectableTargets.Add(selectable, selectable.interactable);
                    selectable.interactable = isInteractable.GetValue(context);
                }

                if (cg != null)
                {
                    cgTargets.Add(cg, cg.interactable);
                    cg.interactable = isInteractable.GetValue(context);
                }
            });
        }

        protected override void Revert()
        {
            // A button that was interactable and was switched off by DoAction is switched on again
            // here.
            foreach (Selectable s in selectableTargets.Keys)
            {
                s.interactable = selectableTargets[s];
            }

            foreach (CanvasGroup c in cgTargets.Keys)
            {
                c.interactable = cgTargets[c];
            }
        }

        protected override void Cleanup()
        {
            selectableTargets = null;
            cgTargets = null;
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("isInteractable"));
            return results;
        }
    }
}
