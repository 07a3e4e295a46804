/*
 * Offers an interaction that casts a named ability from each caster at the chosen targets. Unless
 * dead targets are allowed, CanInteract refuses when no target is alive. It then asks each
 * caster's matching ability whether it can cast, weighs the positive answers with
 * casterEvaluationRequirement, and defers to the base check. Interact sets each caster's combat
 * target and casts. When retriggering is on and the left mouse button is held, it schedules
 * another Interact after retriggerDelay, while Update tracks the button release in between.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.RPG.Interactions;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Combat;

namespace EldeVia.RPG.Abilities
{
    [CATegory("RPG/Interaction")]
    public class UseAbilityInteraction : Interaction
    {
        [Tooltip("The character using the ability.")]
        public CATarget caster;

        [Tooltip("The character to target with the attack.")]
        public CATarget target;

        [Tooltip("Name of the ability to use")]
        public StringValue abilityName;

        [Tooltip("Whether to allow this interaction when the character is dead.")]
        public BoolValue enableWhileDead;

        [Tooltip("If true, the ability will be retriggered as long as the button is down.")]
        public BoolValue retriggerWhileHeld;

        [Tooltip("Delay between triggering when retriggerWhileHeld is on.")]
        public FloatValue retriggerDelay = new FloatValue(1);

        [Tooltip("Number of characters that can cast the ability to be usable")]
        public EvaluationRequirement casterEvaluationRequirement = EvaluationRequirement.Any;

        /// <summary>
        /// Set from the left mouse button only when retriggering is on, and afterwards only cleared
        /// by Update. Retrigger checks it before and after its wait.
        /// </summary>
        private bool mouseIsDown;

        public override Deferred CanInteract(CATContext context)
        {
            if (!enableWhileDead.GetValue(context))
            {
                // Targets without a CombatManager never count as alive, so if none of the targets
                // has one the interaction is refused.
                bool alive = false;
                target.WithTargets(context, (GameObject obj) =>
                {
                    var combat = obj.GetComponent<CombatManager>();
                    if (combat == null)
                    {
                        return;
                    }

                    if (combat.IsAlive)
                    {
                        alive = true;
                    }
                });

                if (!alive)
                {
                    return Deferred.Succeed(false);
                }
            }

            List<Deferred> dlist = new List<Deferred>();
            caster.WithTargets(context, (GameObject obj) =>
            {
                AbilityManager manager = obj.GetComponent<AbilityManager>();
                if (manager == null)
                {
                    return;
                }

                var ctx = new CATContext(context, obj, target.GetTargets(context));

                // Casters lacking an AbilityManager or the named ability add no entry, so they
                // count neither for nor against the requirement.
                Ability ability = manager.GetAbility(abilityName.GetValue(context));
                if (ability == null)
                {
                    return;
                }

                dlist.Add(ability.CanCast(ctx));
            });

            return Deferred.GatherResults(dlist)
                .AddCallback((object res, object[] p) =>
                {
                    var results = res as List<object>;
                    if (results == null)
                    {
                        return (false);
                    }

                    int success = 0;
                    for (int index=0; index < results.Count; index++)
                    {
                        if ((bool)results[index])
                        {
                            success++;
                        }
                    }

                    // For example, two casters of which one can cast give success 1 out of 2
                    // results, and the requirement decides from those numbers.
                    if (!EvaluationUtilities.Evaluate(casterEvaluationRequirement, success, results.Count))
                    {
                        return (false);
                    }

                    return base.CanInteract(context);
                });
        }

        public override Deferred Interact(CATContext context)
        {
            var dlist = new List<Deferred>();
            // Taking fixedTime at the start lets Retrigger subtract however long the casts took
            // from the delay.
            var start = Time.fixedTime;

            var retrigger = retriggerWhileHeld.GetValue(context);

            if (retrigger)
            {
                mouseIsDown = Input.GetMouseButton(0);
            }

            caster.WithTargets(context, (GameObject obj) =>
            {
                AbilityManager manager = obj.GetComponent<AbilityManager>();
                if (manager == null)
                {
                    return;
                }

                // Update any relevant combat target.
                var combat = obj.GetComponent<CombatManager>();
                if (combat != null)
                {
                    combat.SetTarget(context, target.First(context));
                }

                var ctx = new CATContext(context, obj, target.GetTargets(context));
                Ability ability = manager.GetAbility(abilityName.GetValue(context));

                dlist.Add(manager.Cast(ctx, ability, target.GetTargets(context)));
            });

            return Deferred.GatherResults(dlist).AddCallback((object res, object[] p) =>
            {
                // Retriggering is decided after all casts complete, using the button state at that
                // moment as kept by Update.
                if (mouseIsDown)
                {
                    StartCoroutine(Retrigger(context, start));
                }

                return base.Interact(context);
            });
        }

        private IEnumerator Retrigger(CATContext context, float start)
        {
            var delta = Time.fixedTime - start;
            if (!mouseIsDown)
            {
                yield break;
            }

            if (delta < retriggerDelay.GetValue(context))
            {
                // For example, with a delay of 1 and casts that took 0.3 seconds, the wait is 0.7.
                // If casting already took longer than the delay, there is no wait.
                yield return new WaitForSeconds(retriggerDelay.GetValue(context) - delta);
            }

            // Checked again because the button may be released during the wait. The new Interact
            // then reads the button afresh.
            if (!mouseIsDown)
            {
                yield break;
            }

            Interact(context);
        }

        private void Update()
        {
            if (mouseIsDown)
            {
                // Polls only while the flag is set, so once the button is released the flag stays
                // false until the next Interact with retriggering on.
                mouseIsDown = Input.GetMouseButton(0);
            }
        }

        public override List<ValidationResult> Validate()
        {
            var results = base.Validate();
            results.AddRange(ValidateField("caster"));
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("abilityName"));
            results.AddRange(ValidateField("enableWhileDead"));

            return results;
        }
    }

}
