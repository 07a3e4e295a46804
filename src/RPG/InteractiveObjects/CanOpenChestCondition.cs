/*
 * Acts as a condition node that decides whether the resolved chests can be opened by the resolved
 * opener characters. DoCheck builds a child context whose targets are the openers. CallOnChests
 * asks each running ChestBehavior on or under every target object for a deferred CanOpen answer.
 * Once all answers resolve, the callback counts the true ones and hands that tally, the total and
 * the requirement to EvaluationUtilities.Evaluate. Validate appends field checks for target and
 * opener to the base checks.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using System;


namespace EldeVia.RPG.InteractiveObjects
{
    /// <summary>
    /// Checks if a Chest can be opened.
    /// <para>target: The Chest to check.</para>
    /// <para>opener: The character opening the Chest.</para>
    /// <para>evaluationRequirement: How many Chests must be openable to pass.</para>
    /// </summary>
    [CATegory("Condition/RPG/Interactive Objects"), CATDescription("Checks if a Chest can be opened.", new string[] { "target: The Chest to check.", "opener: The character opening the Chest.", "evaluationRequirement: How many Chests must be openable to pass." })]
    public class CanOpenChestCondition : CATCondition
    {
        [UnityEngine.Tooltip("The Chest to check.")]
        public CATarget target;
        [UnityEngine.Tooltip("The character opening the Chest.")]
        public CATarget opener;

        [UnityEngine.Tooltip("How many Chests must be openable to pass.")]
        public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

        public CanOpenChestCondition()
        {
        }

        // Returns one deferred per running ChestBehavior found on each target object, in the order
        // found. GetComponentsInChildren includes the object itself as well as its descendants. If
        // the target set holds both an object and one of its descendants, a chest under both
        // yields two entries and is counted twice.
        List<Deferred> CallOnChests(CATContext context, Func<ChestBehavior, Deferred> call)
        {
            List<Deferred> dlist = new List<Deferred>();
            target.WithTargets(context, delegate (UnityEngine.GameObject obj)
            {
                ChestBehavior[] components = obj.GetComponentsInChildren<ChestBehavior>();
                for (int i = 0; i < components.Length; i++)
                {
                    if (components[i].IsRunning)
                    {
                        dlist.Add(call(components[i]));
                    }
                }
            });
            return dlist;
        }

        protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
        {
            // The openers are wrapped in a new context so that CanOpen sees them as its targets.
            // The chest lookup on the next line still resolves target against the outer context.
            CATContext newContext = new CATContext(context, opener.GetTargets(context));
            return Deferred.GatherResults(CallOnChests(context, chest => chest.CanOpen(newContext))).AddCallback(
                (object res, object[] p) =>
                {
                    // Each gathered entry is unboxed as bool, so every CanOpen deferred must
                    // resolve to a bool or the cast throws. Example: three running chests, two of
                    // which answer true, give count 3 and passed 2. With no running chests, count
                    // is 0.
                    List<object> results = res as List<object>;
                    int count = results.Count;
                    int passed = 0;
                    for (int i = 0; i < results.Count; i++)
                    {
                        if ((bool)results[i])
                        {
                            passed++;
                        }
                    }

                    return EvaluationUtilities.Evaluate(evaluationRequirement, passed, count);
                });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> v = base.Validate();
            v.AddRange(ValidateField("target"));
            v.AddRange(ValidateField("opener"));
            return v;
        }
    }
}
