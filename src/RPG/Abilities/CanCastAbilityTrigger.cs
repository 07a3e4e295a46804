/*
 * Watches one or more Ability components and reports through the trigger callback when their
 * readiness to cast changes. StartListening resolves the targets to Ability components once, then
 * starts PollLoop. PollLoop asks each ability CanCast in turn, tallies the positive answers, and
 * fires true or false only when the outcome differs from the current triggered state. Polling
 * repeats every pollInterval seconds for as long as IsListening holds.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
    /// <summary>
    /// Trigger that fires when a specific ability is ready to cast.
    /// 
    /// WARNING!
    /// Since Abilities tend to have conditions, this polls periodically to
    /// find out if a condition has changed or not.
    /// </summary>
    [CATegory("Action/RPG/Abilities")]
    [CATDescription("Fires when the specified ability can be cast.",
        "target: The ability or abilities to check.",
        "pollInterval: Since ability casting relies on conditions, this is the frequency that this trigger will check for changes.",
        "evaluationRequirement: How many abilities targeted must be ready to cast in order to fire.")]
    public class CanCastAbilityTrigger : CATrigger
    {
        [Tooltip("The ability or abilities to check.")]
        public CATarget target;

        /// <summary>
        /// Since ability casting relies on conditions, this is the frequency that this trigger will check for changes.
        /// </summary>
        [Tooltip("Since ability casting relies on conditions, this is the frequency that this trigger will check for changes.")]
        public FloatValue pollInterval = new FloatValue(0.2f);

        /// <summary>
        /// How many abilities targeted must be ready to cast in order to fire.
        /// </summary>
        [Tooltip("How many abilities targeted must be ready to cast in order to fire.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// Filled once per StartListening from the target objects, skipping objects without an
        /// Ability, so later target changes are not seen until listening restarts.
        /// </summary>
        private List<Ability> abilities;

        public override Deferred StartListening(CATContext context, TriggerCallback callback)
        {
            // A repeat call while already listening goes straight to the base, so the ability list
            // is not rebuilt and no second poll loop starts.
            if (IsListening)
            {
                return base.StartListening(context, callback);
            }

            var ret = base.StartListening(context, callback);

            abilities = new List<Ability>();
            target.WithTargets(context, (GameObject obj) =>
            {
                var abil = obj.GetComponent<Ability>();
                if (abil == null)
                {
                    return;
                }

                abilities.Add(abil);
            });

            StartCoroutine(PollLoop(context));
            return ret;
        }

        private IEnumerator PollLoop(CATContext context)
        {
            var targets = new List<GameObject>();

            while (IsListening)
            {
                int match = 0;

                targets.Clear();

                for (int index = 0; index < abilities.Count; index++)
                {
                    var abil = abilities[index];

                    var dfrd = abil.CanCast(context);
                    // Each CanCast is awaited before the next one is asked, so the checks run one
                    // after another rather than side by side.
                    yield return dfrd;

                    if ((bool)dfrd.result)
                    {
                        match++;
                        targets.Add(abil.gameObject);
                    }
                }

                // For example, with three abilities of which two report true, Evaluate receives
                // match 2 and total 3. The trigger then fires true only if it was not already
                // triggered and false only if it was, so an unchanged outcome fires nothing.
                bool res = EvaluationUtilities.Evaluate(evaluationRequirement, match, abilities.Count);
                if (res && !triggered)
                {
                    Fire(true, targets);
                }
                else if (!res && triggered)
                {
                    Fire(false, targets);
                }

                yield return new WaitForSeconds(pollInterval.GetValue(context));
            }
        }

        public override List<ValidationResult> Validate()
        {
            var result = base.Validate();
            result.AddRange(ValidateField("target"));
            result.AddRange(ValidateField("pollInterval"));

            return result;
        }

    }

}
