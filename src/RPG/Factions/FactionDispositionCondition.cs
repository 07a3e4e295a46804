/*
 * Passes when enough targets hold the wanted disposition toward a named faction. The faction name
 * is read once. Each target with a FactionManager is then counted and compared through that
 * manager's GetDisposition, which falls back to a weighted blend of the target's faction entries
 * when it has no direct entry. Matching targets are forwarded to newTargets only if the overall
 * evaluation passes.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Factions
{
    [CATegory("Condition/RPG/Factions")]
    [CATDescription("Determines the disposition of the target to a specified faction and compares it to the input.", "target: The target to check the disposition of.", "factionName: The name of the faction to check.", "disposition: The disposition to use in the check.", "range: The range to use if the comparison type is set to range.", "comparion: The type of comparison to use.", "evaluationRequirement: How many targets must pass the comparison.")]
    public class FactionDispositionCondition: CATCondition
    {
        // The target to check the disposition of.
        [Tooltip("The target to check the disposition of.")]
        public CATarget target;
        // The name of the faction to check.
        [Tooltip("The name of the faction to check.")]
        public StringValue factionName;
        // The disposition to use in the check.
        [Tooltip("The disposition to use in the check.")]
        public IntegerValue disposition;
        // The range to use if the comparison type is set to range.
        [Tooltip("The range to use if the comparison type is set to range.")]
        public IntegerValue range;
        // The type of comparison to use.
        [Tooltip("The type of comparison to use.")]
        public ComparisonType comparison;
        // How many targets must pass the comparison.
        [Tooltip("How many targets must pass the comparison.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
        {
            string fname = this.factionName.GetValue(context);
            int total = 0;
            int match = 0;
            List<GameObject> targets = new List<GameObject>();
            this.target.WithTargets(context, obj =>
            {
                // Load FactionManager.
                FactionManager mgr = obj.GetComponent<FactionManager>();
                // Targets without a FactionManager are skipped and do not raise total, so they
                // neither pass nor fail the requirement.
                if (mgr == null)
                {
                    return;
                }

                int fdis = mgr.GetDisposition(fname);
                total++;

                // disposition and range are read again for each target, so context-dependent
                // values are evaluated every time.
                if (ComparisonUtilities.Compare(this.comparison, fdis, this.disposition.GetValue(context), this.range.GetValue(context)))
                {
                    match++;
                    targets.Add(obj);
                }
            });

            // With no counted targets both match and total are zero, and the outcome rests on how
            // EvaluationUtilities treats that case.
            bool result = EvaluationUtilities.Evaluate(this.evaluationRequirement, match, total);
            if (result)
            {
                newTargets.AddRange(targets);
            }
            // The check finishes at once; the deferred already carries the result.
            return Deferred.Succeed(result);
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("factionName"));
            results.AddRange(ValidateField("disposition"));
            results.AddRange(ValidateField("range"));
            return results;
        }
    }
}
