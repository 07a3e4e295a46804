using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.AttackSlot
{
    // This condition will evaluate to "true" if there is an attack slot available.  This is useful, for instance,
    //  to start a particular attack only if there is open attack slot to perform it.
    [CATegory("Condition/RPG/Attack Slot"),
     CATDescription("True if the target(s) have an available attack slot.",new string[]{
        "target: the target(s) to check.",
        "evaluationRequirement: how many target(s) must have a slot for this to succeed."
     })]
    public class HasAvailableAttackSlotCondition : CATCondition
    {
        [Tooltip("the target(s) to check.")]
        public CATarget target;
        [Tooltip("how many target(s) must have a slot for this to succeed.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
        
        // Objects without an AttackSlotManager count toward neither total nor match, so they never
        // make the requirement fail. On failure newTargets is left unchanged.
        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            List<GameObject> targets = new List<GameObject>();
            int total = 0;
            int match = 0;
            target.WithTargets(context, (tobj) =>
            {
                AttackSlotManager asm = tobj.GetComponent<AttackSlotManager>();
                if (asm == null) return;

                ++total;
                if (asm.HasAvailableSlot())
                {
                    match++;
                    targets.Add(tobj);
                }
            });
            
            // start evaluating using our requirements
            bool result = EvaluationUtilities.Evaluate(evaluationRequirement,match,total);
            // Only targets that have a free slot are passed on, and only when the overall
            // requirement passes.
            if (result)
            {
                newTargets.AddRange(targets);
            }

            return Deferred.Succeed(result);
        }
        
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            return results;
        }
    }
}
