using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    /// <summary>
    /// Reads canReduce, damage, damageType and attackRangeType from context.scope, so it must run
    /// inside a scope that defines them. It writes the reduced damage back to scope["damage"].
    /// </summary>
    [CATegory("Action/RPG/Combat"), 
     CATDescription("To be used as part of a damage application stack. This will apply a damage reduction.",new String[]{
        "reductionStatName: The stat to use to reduce the damage.",
        "prependDamageType: Whether to prepend the type of damage to the name of the stat.",
        "prependAttackRangeType: Whether to prepend the attack range type to the name of the stat.",
        "isPercent: Whether the reduction stat represents a percentage (vs an amount)",
        "randomReductionStatName: "
     })]
    public class ReduceDamageAction : CATInstantAction
    {
        public StringValue reductionStatName;
        public BoolValue prependDamageType;
        public BoolValue prependAttackRangeType;
        public BoolValue isPercent;
        public StringValue randomReductionStatName;
        public StringValue applyReductionToFuelName;
        public ValueReference storeReductionAmountIn;
        public List<FloatOperation> operations;

        protected override void DoAction(CATContext context)
        {
            // check to see if we are allowed to be reduced.
            bool canReduce = (bool) context.scope["canReduce"].GetGenericValue(context);
            if (!canReduce)
            {
                return;
            }

            // damage reduction is only allowed if there is one target
            if (context.targets.Count != 1)
            {
                return;
            }

            // get our target
            GameObject target = context.targets[0];

            // get our value holder
            var vh = target.GetComponent<ValueHolder>();
            
            // get our reduction stat name
            string rdname = reductionStatName.GetValue(context);

            // if we have a damage type prepend amount.
            if (!string.IsNullOrEmpty(rdname))
            {
                if (prependDamageType.GetValue(context))
                {
                    // Names are joined with no separator, and the range type's enum name is
                    // prepended last so it ends up first. With damage type "fire" and stat
                    // "Resist", the name becomes the enum name followed by "fireResist".
                    rdname = (string)context.scope["damageType"].GetGenericValue(context) + rdname;
                }
            
                // prepend attack range type if set
                if (prependAttackRangeType.GetValue(context))
                {
                    rdname = (AttackRangeType) context.scope["attackRangeType"].GetGenericValue(context) + rdname;
                }
            }

            // get our random reduction stat name
            string rrdname = randomReductionStatName.GetValue(context);
            if (!string.IsNullOrEmpty(rrdname))
            {
                // if we have a damage type prepend amount.
                if (prependDamageType.GetValue(context))
                {
                    rrdname = (string)context.scope["damageType"].GetGenericValue(context) + rrdname;
                }
            
                // prepend attack range type if set
                if (prependAttackRangeType.GetValue(context))
                {
                    rrdname = (AttackRangeType) context.scope["attackRangeType"].GetGenericValue(context) + rrdname;
                }
            }
            
            
            // get our current damage value
            float damage = (float) context.scope["damage"].GetGenericValue(context);

            // The flat stat sets the reduction, and the random stat adds on top of it.
            float reductionAmount = 0f;

            if (!string.IsNullOrEmpty(rdname) && vh.ContainsKey(rdname))
            {
                float reductionAmt = (float) vh[rdname].GetGenericValue(context);
                if (isPercent.GetValue(context))
                {
                    // Percent stats are fractions: 40 damage with a stat of 0.25 removes 10.
                    reductionAmount = damage * reductionAmt;
                }
                else
                {
                    reductionAmount = reductionAmt;
                }
            }

            if (!string.IsNullOrEmpty(rrdname) && vh.ContainsKey(rrdname))
            {
                float reductionAmt = (float) vh[rrdname].GetGenericValue(context);
                if (isPercent.GetValue(context))
                {
                    // The random part draws from 0 up to the stat. A stat of 0.2 on 50 damage
                    // removes between 0 and 10.
                    reductionAmount += damage * UnityEngine.Random.Range(0f, reductionAmt);
                }
                else
                {
                    reductionAmount += UnityEngine.Random.Range(0f, reductionAmt);
                }
            }
            
            // apply our operations
            reductionAmount = FloatOperation.ApplyMultiple(context, reductionAmount, operations);
            
            // cap damage reduction at current damage to avoid gaining damage when 
            //  the reduction is too high.
            if (reductionAmount > damage)
            {
                reductionAmount = damage;
            }

            // check to see if we have an applyReductionToFuelName value
            string applyToName = applyReductionToFuelName.GetValue(context);
            if (!string.IsNullOrEmpty(applyToName))
            {
                // The fuel stat is charged with the capped reduction, so it never pays more than
                // the incoming damage. A name that is not a FuelStat is ignored.
                FuelStat fs = vh[applyToName] as FuelStat;
                if (fs != null)
                {
                    fs.ModifyValue(context, -reductionAmount);
                }
            }
            
            // save our damage reduction to somewhere, if set
            storeReductionAmountIn.SetValue(context,reductionAmount);
            
            // set our updated damage
            context.scope["damage"].SetGenericValue(context, damage - reductionAmount);
        }
    }
}
