/*
 * Condition that decides whether the dialogue service holds NPC dialogue state for its targets,
 * keyed by each target GameObject's name. After resolving the Conductor and its IDialogueService,
 * it counts every target in total and those with a non-null NPCDialogueState in count.
 * EvaluationUtilities.Evaluate then combines the two counts under the evaluation requirement.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Dialogues
{
    [CATDescription ("Determines if the player has spoken with the target.", new string[] {})]
    [CATegory ("Condition/RPG/Dialogue")]
    public class HasSpokenWithCondition : CATCondition
    {
        [Tooltip ("The Target GameObject to check the active state of.")]
        public CATarget target;
        // Decides how the matched and total counts combine; defaults to Any.
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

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

            int count = 0;
            int total = 0;
            target.WithTargets (context, (obj) => {
                total++;

                // The lookup uses the GameObject name. Objects that share a name therefore share
                // the result, and a renamed object no longer matches its recorded state.
                NPCDialogueState state = dsvc.GetNPCDialogueState (obj.name);

                if (state != null) {
                    count++;
                }
            });

            return Deferred.Succeed (EvaluationUtilities.Evaluate (evaluationRequirement, count, total));
        }

        public override List<ValidationResult> Validate ()
        {
            List<ValidationResult> results = base.Validate ();
            results.AddRange (ValidateField ("target"));

            // This is only a warning; the check itself still runs with zero targets.
            if (target.type == CATargetType.None)
                results.Add (ValidationResult.Warning (this, "target", "No target is specified, nothing will happen."));

            return results;
        }
    }
}
