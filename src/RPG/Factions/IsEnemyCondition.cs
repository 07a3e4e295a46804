/*
 * Checks every pairing of a target and an enemy candidate, both needing a FactionManager. A
 * candidate counts as an enemy when the service's disposition from the target toward it is below
 * threshhold. The requirement is judged over all pairings, and matching candidates reach
 * newTargets only when it passes; a missing conductor or FactionService fails the check without
 * adding any.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    [CATegory("Condition/RPG/Factions")]
    [CATDescription("Determine if a character is an enemy of the target based on the threshhold.", "target: The character with a Faction Manager to check the enemy against.", "enemy: Another character with a Faction Manager to check if it is an enemy of the target.", "threshhold: Any disposition under this number will be considered enemy.", "evaluationRequirement: How many enemies/targets must match.")]
    public class IsEnemyCondition: CATCondition
    {
        [Tooltip("The character with a Faction Manager to check the enemy against.")]
        public CATarget target;

        [Tooltip("Another character with a Faction Manager to check if it is an enemy of the target.")]
        public CATarget enemy;

        [Tooltip("Any disposition under this number will be considered enemy.")]
        public IntegerValue threshhold;

        [Tooltip("How many enemies/targets must match.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            // Load Conductor.
            Conductor conductor = Conductor.GetConductor();
            if (conductor == null)
            {
                return Deferred.Succeed(false);
            }

            // Load Faction Service.
            FactionService fsvc = conductor.GetLocalServiceByInterface<FactionService>();
            if (fsvc == null)
            {
                return Deferred.Succeed(false);
            }

            int total = 0;
            int match = 0;
            List<GameObject> targs = new List<GameObject>();
            this.target.WithTargets(context, o =>
            {
                // Load FactionManager.
                FactionManager mgr = o.GetComponent<FactionManager>();
                // Targets without a manager add no pairings at all.
                if (mgr == null)
                {
                    return;
                }

                // The enemy targets are enumerated again for every target, so total counts
                // pairings: with two targets and three candidates it can reach six, and a
                // candidate is added once per target that judges it an enemy.
                this.enemy.WithTargets(context, o2 =>
                {
                    // Load FactionManager.
                    FactionManager mgr2 = o2.GetComponent<FactionManager>();
                    if (mgr2 == null)
                    {
                        return;
                    }

                    total++;

                    // Argument order asks how the target feels toward the candidate, as
                    // IsFriendCondition and IsEnemyTrigger do.
                    int dispo = fsvc.GetDisposition(mgr, mgr2);

                    // The comparison is strict: a disposition equal to threshhold is not an enemy,
                    // so with threshhold 0 a value of 0 does not match.
                    if (dispo < this.threshhold.GetValue(context))
                    {
                        match++;
                        targs.Add(o2);
                    }
                });
            });

            bool result = EvaluationUtilities.Evaluate(this.evaluationRequirement, match, total);
            if (result)
            {
                newTargets.AddRange(targs);
            }
            return Deferred.Succeed(result);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("enemy"));
            results.AddRange(ValidateField("threshhold"));
            return results;
        }
    }
}
