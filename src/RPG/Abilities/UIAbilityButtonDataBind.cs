/*
 * Binds a UI Button to casting abilities. A click casts each ability target through each caster's
 * AbilityManager, and a polling coroutine keeps the button's interactable state in step with
 * whether casting is possible. Awake wires the click handler once, and each BindData refreshes the
 * icon from the first ability and restarts the poll with the current context. The poll first
 * requires enough casters to be idle, then enough abilities to pass CanCast, both judged by
 * evaluationRequirement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Combat;

namespace EldeVia.RPG.Abilities
{
    /// <summary>
    /// This only calls the ability gameobjects
    /// </summary>
    [CATegory("UI/Abilities")]
    [RequireComponent(typeof(Button))]
    public class UIAbilityButtonDataBind : DataBindBase
	{
		public CATarget caster;
		public CATarget ability;
        public CATarget target;

        /// <summary>
        /// The interval in seconds between checks of whether the button should be interactable.
        /// </summary>
        public FloatValue pollInterval = new FloatValue(0.2f);

        /// <summary>
        /// How many targeted entities need to be ready for the button to be available.
        /// </summary>
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        private Button button;
        private UIButtonEvents wrapper;
        private Coroutine pollCoroutine;
        private Image image;

        protected void Awake()
		{
			button = GetComponent<Button>();
            image = GetComponent<Image>();
            // GetOrAddComponent makes sure the event wrapper exists, so the subscription works on
            // a button that had no wrapper set up beforehand.
            wrapper = button.gameObject.GetOrAddComponent<UIButtonEvents>();
            wrapper.Subscribe(wrapper.EventName, OnButtonClicked);
		}

		protected override void BindData()
		{
            base.BindData();

            // The icon is set only when this object has an Image and the first ability target
            // carries an Ability; otherwise the current sprite stays.
            if (image != null)
            {
                var abil = ability.First(context);
                if (abil != null)
                {
                    var a = abil.GetComponent<Ability>();
                    if (a != null)
                    {
                        image.sprite = a.icon.GetValue(context);
                    }
                }
            }

            // A new bind stops the poll loop of the last one.
            if (pollCoroutine != null)
            {
                StopCoroutine(pollCoroutine);
            }
            // The loop captures the context of this bind and keeps polling with it until the next
            // bind replaces the loop.
            pollCoroutine = StartCoroutine(PollLoop(context));
        }

        private void OnButtonClicked(CATEvent evt)
        {
            var button = evt.data as Button;
            // Events whose data is not a Button are ignored.
            if (button != null)
            {
                caster.WithTargets(context, (GameObject obj) =>
                {
                    ability.WithTargets(context, (GameObject aobj) =>
                    {
                        var abil = aobj.GetComponent<Ability>();
                        if (abil == null)
                        {
                            return;
                        }

                        var manager = obj.GetComponent<AbilityManager>();
                        if (manager == null)
                        {
                            return;
                        }
                        // Targets are fetched for each caster and ability pair. With a None target
                        // type, the caster's current combat target is added if it has one.
                        var targets = target.GetTargets(context);

                        if (target.type == CATargetType.None)
                        {
                            var combat = obj.GetComponent<CombatManager>();
                            if (combat != null)
                            {
                                var tar = combat.target.GetValue(context);
                                if (tar != null)
                                {
                                    targets.Add(tar);
                                }
                            }
                        }

                        // With two casters and two abilities, Cast is called up to four times,
                        // once for each pair where the caster has an AbilityManager and the object
                        // has an Ability.
                        manager.Cast(context, abil, targets);
                    });
                });
            }
        }

        private IEnumerator PollLoop(CATContext context)
        {
            var targets = new List<GameObject>();

            while (true)
            {
                int match = 0;
                int total = 0;

                // Check if the caster is casting.
                caster.WithTargets(context, (GameObject obj) =>
                {
                    AbilityManager manager = obj.GetComponent<AbilityManager>();
                    if (manager == null)
                    {
                        return;
                    }
                    // Casters without an AbilityManager count toward neither match nor total.
                    total++;
                    if (!manager.Casting)
                    {
                        match++;
                    }
                });

                bool res = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);
                // If too few casters are idle, the ability checks are skipped for this round and
                // the button stays disabled until the next poll.
                if (!res)
                {
                    button.interactable = false;
                    yield return new WaitForSeconds(pollInterval.GetValue(context));
                    continue;
                }

                match = 0;
                total = 0;

                var abilities = ability.GetTargets(context);
                var atargets = target.GetTargets(context);

                targets.Clear();

                // Add the caster's combat target when no target is set
                if (target.type == CATargetType.None)
                {
                    var a = caster.First(context);
                    if (a != null)
                    {
                        var combat = a.GetComponent<CombatManager>();
                        if (combat != null)
                        {
                            var tar = combat.target.GetValue(context);
                            if (tar != null)
                            {
                                atargets.Add(tar);
                            }
                        }
                    }
                }

                // The ability checks run as the first caster against the explicit targets, plus
                // that caster's combat target when no target is set.
                var newContext = new CATContext(context, caster.First(context), atargets);

                for (int index = 0; index < abilities.Count; index++)
                {
                    var abil = abilities[index].GetComponent<Ability>();
                    if (abil == null)
                    {
                        continue;
                    }

                    total++;

                    var dfrd = abil.CanCast(newContext);
                    // Objects without an Ability are skipped and left out of total, and each
                    // CanCast is waited on in turn. For example, three abilities with two ready
                    // give match 2 and total 3 for the final evaluation.
                    yield return dfrd;

                    if ((bool)dfrd.result)
                    {
                        match++;
                        targets.Add(abil.gameObject);
                    }
                }

                res = EvaluationUtilities.Evaluate(evaluationRequirement, match, total);
                if (res)
                {
                    button.interactable = true;
                }
                else
                {
                    button.interactable = false;
                }

                // Interactable is rewritten on every pass, even when it has not changed.
                yield return new WaitForSeconds(pollInterval.GetValue(context));
            }
        }

    }
}
