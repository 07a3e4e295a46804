/*
 * Checks every pairing of a target and a friend candidate, both needing a FactionManager. A
 * pairing counts as friendly when the disposition from the target toward the candidate is above
 * threshhold. The requirement is judged over all pairings, friendly candidates reach newTargets
 * only when it passes, and a missing conductor or FactionService fails the check.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    [CATegory("Condition/RPG/Factions")]
    [CATDescription("Determine if a character is an friend of the target based on the threshhold.", "target: The character with a Faction Manager to check the friend against.", "friend: Another character with a Faction Manager to check if it is an friend of the target.", "threshhold: Any disposition over this number will be considered friend.", "evaluationRequirement: How many friends/targets must match.")]
    public class IsFriendCondition: CATCondition
    {
        [Tooltip("The character with a Faction Manager to check the friend against.")]
        public CATarget target;

        [Tooltip("Another character with a Faction Manager to check if it is an friend of the target.")]
        public CATarget friend;

        [Tooltip("Any disposition under this number will be considered friend.")]
        public IntegerValue threshhold;

        [Tooltip("How many friends/targets must match.")]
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
                // Targets without a manager contribute no pairings.
                if (mgr == null)
                {
                    return;
                }

                // Candidates are enumerated per target, so total counts pairings and one candidate
                // can be added more than once.
                this.friend.WithTargets(context, o2 =>
                {
                    // Load FactionManager.
                    FactionManager mgr2 = o2.GetComponent<FactionManager>();
                    if (mgr2 == null)
                    {
                        return;
                    }

                    total++;

                    // mgr's view of mgr2 uses mgr2's faction name when it has one and otherwise a
                    // weighted blend of mgr2's entries.
                    int dispo = fsvc.GetDisposition(mgr, mgr2);

                    // Strict comparison: with threshhold 50, a disposition of 50 is not friendly,
                    // while 51 is.
                    if (dispo > this.threshhold.GetValue(context))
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
            results.AddRange(ValidateField("friend"));
            results.AddRange(ValidateField("threshhold"));
            return results;
        }
    }
}
