using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    [CATegory("Action/RPG/Combat"),
     CATDescription("Apply healing to a target.",new string[]{
         "target: The target to heal.", 
         "minHealAmount: The minimum healing amount.",
         "maxHealAmount: The maximum healing amount.",
         "operations: Operations to apply to the healing amount."})]
    public class HealAction : CATInstantAction
    {
        [Tooltip("The target to heal.")]
        public CATarget target;

        [Tooltip("The minimum healing amount.")]
        public FloatValue minHealAmount;
        [Tooltip("The maximum healing amount.")]
        public FloatValue maxHealAmount;
        
        [Tooltip("Operations to apply to the healing amount.")]
        public List<FloatOperation> operations;
        
        protected override void DoAction(CATContext context)
        {
            // Targets missing either a CombatManager or a ValueHolder are skipped silently.
            target.WithTargets(context, (obj) =>
            {
                // get our combat manager
                var cm = obj.GetComponent<CombatManager>();
                
                // if we don't have one, then there is nothing more to do
                if (cm == null) return;
                
                // get our value holder
                var vh = obj.GetComponent<ValueHolder>();
                
                // if we don't have one, then nothing more to do.
                if (vh == null)
                {
                    return;
                }
                
                // our base healing amount
                float healAmount = UnityEngine.Random.Range(minHealAmount.GetValue(context), maxHealAmount.GetValue(context));

                // now apply our operations
                healAmount = FloatOperation.ApplyMultiple(context, healAmount, operations);
                
                // get our health value
                var healthStat = vh[cm.healthStatName];

                // check if we are just a fuel stat
                if (healthStat is FuelStat)
                {
                    var fuelHealthStat = healthStat as FuelStat;
                    fuelHealthStat.ModifyValue(context, healAmount);
                }
                else
                {
                    // convert to a float and just do the stat change by reassigning its value
                    var newHealth = (float) healthStat.GetGenericValue(context);
                    healthStat.SetGenericValue(context, newHealth + healAmount);    
                }
                
                // fire our event.
                cm.FireEvent("OnHeal",healAmount);
            });
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("minHealAmount"));
            results.AddRange(ValidateField("maxHealAmount"));
            return results;
        }
    }
}
