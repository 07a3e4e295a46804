/*
 * Deals randomized damage from each source to each target, then picks a branch of child actions
 * from the outcome. DoAction rolls one amount between the min and max values and runs it through
 * the operations list in order. For every source/target pair whose target has a CombatManager, it
 * calls ApplyDamage with a context narrowed to that single target. When each deferred result
 * arrives, a positive amount runs the Actions children and any other value runs ElseActions.
 */
using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    [CATegory("Action/RPG/Combat"), 
     CATAllowSubObjects(typeof(CATAction)),
     CATAllowChildActionTypes(CATActionType.Else),
     CATDescription("Do damage to a target with various options.",new String[]{
        "source: The source of the damage",
        "target: The target to damage.",
        "attackRangeType: What type of attack is this from",
        "damageType: The type of the damage.",
        "minDamageAmount: The minimum damage to apply.",
        "maxDamageAmount: The maximum damage to apply.",
        "operations: Operations to apply to the damage.",
        "canMiss: Can this damage miss the target?",
        "canBlock: Can the target block this damage?",
        "canDodge: Can the target dodge this damage?",
        "canReduce: Can the target reduce this damage with armor or other means?"})]
    public class DamageAction : CATInstantAction
    {
        [Tooltip("The source of the damage")]
        public CATarget source = new CATarget(CATargetType.Owner);
        [Tooltip("The target to damage.")]
        public CATarget target = new CATarget(CATargetType.Targeted);
        [Tooltip("What type of attack is this from")]
        public AttackRangeType attackRangeType;

        [Header("Damage")]
        [Tooltip("The type of the damage.")]
        public StringValue damageType = new StringValue("physical");
        [Tooltip("The minimum damage to apply.")]
        public FloatValue minDamageAmount;
        [Tooltip("The maximum damage to apply.")]
        public FloatValue maxDamageAmount;
        
        [Tooltip("Operations to apply to the damage.")]
        public List<FloatOperation> operations;
        
        [Header("Avoidance")]
        [Tooltip("Can this damage miss the target?")]
        public BoolValue canMiss = new BoolValue(true);
        [Tooltip("Can the target block this damage?")]
        public BoolValue canBlock = new BoolValue(true);
        [Tooltip("Can the target dodge this damage?")]
        public BoolValue canDodge = new BoolValue(true);
        [Tooltip("Can the target reduce this damage with armor or other means?")]
        public BoolValue canReduce = new BoolValue(true);

        // These are the regular children. A child is left out if its name contains "else" in any
        // letter case, even when its actionTypes is None, so its name alone can move it to the
        // other branch.
        public List<CATAction> Actions =>
            FilterChildren<CATAction>(action =>
            {   
                // Never check "Else" actions.
                if (action.name.ToLower().Contains("else"))
                {
                    return false;
                }

                // A child that carries any action type flag, Else or otherwise, is left out of the
                // regular branch.
                if (action.actionTypes != CATActionType.None)
                {
                    return false;
                }
                
                return true;
            });
        
        // The else branch takes a child that has either the Else type flag or "else" in its name,
        // so a child named "OrElseHeal" lands here with no flag set. A child with a type other
        // than Else and no such name is in neither list.
        public List<CATAction> ElseActions =>
            FilterChildren<CATAction>(action =>
            {   
                // Only take "Else" actions.
                if (action.actionTypes == CATActionType.Else)
                {
                    return true;
                }

                if (action.name.ToLower().Contains("else"))
                {
                    return true;
                }

                return false;
            });
        
        // The roll happens once per call, before any target is visited, so every source/target
        // pair starts from the same amount. For example, min 5 and max 10 rolling 7.3 sends 7.3 to
        // each of three targets, and any difference between targets comes from ApplyDamage.
        protected override void DoAction(CATContext context)
        {
            // get our initial damage amount
            float damage = UnityEngine.Random.Range(minDamageAmount.GetValue(context), maxDamageAmount.GetValue(context));
            
            // add damage using operations.
            for (int i = 0; i < operations.Count; i++)
            {
                // Each operation gets the output of the one before it, so order matters. From 10,
                // an operation that adds 2 followed by one that doubles gives 24, while the
                // reverse order gives 22.
                damage = operations[i].Apply(context, damage);
            }
            
            // The loops are nested, so 2 sources and 3 targets call ApplyDamage up to six times,
            // and a child branch runs once for each call that completes.
            source.WithTargets(context, (source) =>
            {
                
                // get all our targets
                target.WithTargets(context, (target) =>
                {
                    // get our combat manager on the target
                    var cm = target.GetComponent<CombatManager>();
                    
                    // if we don't have one, then nothing more to do.
                    if (cm == null)
                    {
                        return;
                    }

                    // Create a temporary context holding only this one target instead of the entire list,
                    //   since the damage math uses source/target from the context.
                    List<GameObject> targetList = new List<GameObject>();
                    targetList.Add(target);
                    // The new context is built from the outer context, this source and a
                    // one-element list, so the damage math sees only this target.
                    CATContext newContext = new CATContext(context, source, targetList);
                    
                    // get our final damage amount.
                    cm.ApplyDamage(newContext, source, damage, damageType.GetValue(context),
                                        canMiss.GetValue(context), canDodge.GetValue(context),
                                        canBlock.GetValue(context), canReduce.GetValue(context),
                                        (int)attackRangeType )
                        .AddCallback((res, p)=>
                        {
                            // The deferred result is unboxed straight to float, so it must be a
                            // boxed float; any other boxed type throws.
                            float rval = (float) res;

                            // A result of zero or less counts as no damage dealt.
                            if (rval > 0f)
                            {
                                // Both branches run with the original context, not the
                                // single-target one, so child actions see the full target list.
                                return RunActions(Actions, context);
                            }

                            return RunActions(ElseActions, context);
                        });
                });
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField("source"));
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("damageType"));
            results.AddRange(ValidateField("minDamageAmount"));
            results.AddRange(ValidateField("maxDamageAmount"));
            results.AddRange(ValidateField("canMiss"));
            results.AddRange(ValidateField("canBlock"));
            results.AddRange(ValidateField("canDodge"));
            results.AddRange(ValidateField("canReduce"));
            
            return results;
        }
    }
}
