/*
 * Rolls whether an attack hits its single target in two stages, first the attacker's accuracy and
 * then the defender's dodge, and returns true only when the attack lands. Both stat names are
 * built the same way, by prepending the damageType and attackRangeType scope values when
 * configured. Each stat is adjusted by its own operations list before its roll. A miss or a dodge
 * plays a trigger animation, raises OnMiss or OnDodge on the target's CombatManager, raises
 * OnAbilityMissed or OnAbilityDodged on the item when one is in scope, and fails the check.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
	[CATDescription("Check if a target is hit. Used within Damage Application Stack.", 
		"accuracyStatName: The attacker's accuracy stat.", 
		"accuracyOperations: Math operations to apply to the accuracy.",
		"prependDamageTypeToAccuracy: Whether to prepend the damage type to the accuracy stat name.",
		"prependAttackRangeTypeToAccuracy: Whether to prepend the attack range to the accuracy stat name.",
		"missAnimationTarget: The target to use to play miss animations on.",
		"missAnimationParameter: The animation parameter to use when missing.",
		"dodgeStatName: The defender's dodge stat.",
		"dodgeOperations: Math operations to apply to the dodge stat.",
		"prependDamageTypeToDodge: Whether to prepend the damage type to the dodge stat name.",
		"prependAttackRangeTypeToDodge: Whether to prepend the attack range to the dodge stat name.",
		"dodgeAnimationTarget: The target to use to play dodge animations on.",
		"dodgeAnimationParameter: The animation parameter to use when dodging.")]
    [CATegory("Condition/RPG/Combat")]
    public class HitCheckCondition : CATCondition
    {
		[Header("Accuracy")]
		[Tooltip("The attacker's accuracy stat.")]
		public StringValue accuracyStatName;
		[Tooltip("Math operations to apply to the accuracy.")]
		public List<FloatOperation> accuracyOperations;
		[Tooltip("Whether to prepend the damage type to the accuracy stat name.")]
		public BoolValue prependDamageTypeToAccuracy;
		[Tooltip("Whether to prepend the attack range to the accuracy stat name.")]
		public BoolValue prependAttackRangeTypeToAccuracy;

		[Tooltip("The target to use to play miss animations on.")]
		public CATarget missAnimationTarget;
		[Tooltip("The animation parameter to use when missing.")]
		public StringValue missAnimationParameter;

		[Header("Dodge")]
		[Tooltip("The defender's dodge stat.")]
		public StringValue dodgeStatName;
		[Tooltip("Math operations to apply to the dodge stat.")]
		public List<FloatOperation> dodgeOperations;
		[Tooltip("Whether to prepend the damage type to the dodge stat name.")]
		public BoolValue prependDamageTypeToDodge;
		[Tooltip("Whether to prepend the attack range to the dodge stat name.")]
		public BoolValue prependAttackRangeTypeToDodge;
		[Tooltip("The animation parameter to use when dodging.")]
		public StringValue dodgeAnimationParameter;
		[Tooltip("The target to use to play dodge animations on.")]
		public CATarget dodgeAnimationTarget = new CATarget(CATargetType.Targeted);

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			InventoryItem item = null;
			if(context.scope.ContainsKey("Item"))
				item = context.scope["Item"].GetGenericValue(context) as InventoryItem;
			// With canMiss off the attack hits outright, and the dodge stage is skipped as well.
			bool canMiss = (bool)context.scope["canMiss"].GetGenericValue(context);
			if(!canMiss)
			{
				return Deferred.Succeed(true);
			}
			// Exactly one target is required; any other count fails the check.
			if (context.targets.Count != 1)
				return Deferred.Succeed(false);
			var owner = context.owner;
			var target = context.targets[0];
			var targetValues = target.GetComponent<ValueHolder>();
			var combatTarget = target.GetComponent<CombatManager>();
			var ownerValues = owner.GetComponent<ValueHolder>();
			// The accuracy stat is read from the attacker, so an attacker without a ValueHolder
			// logs a warning and the check fails.
			if(ownerValues == null)
			{
				Debug.LogWarning("Can't use HitCheckCondition if the attacker doesn't have a ValueHolder.", this.gameObject);
				return Deferred.Succeed(false);
			}
            // The target needs a ValueHolder for its dodge stat and a CombatManager to receive the
            // miss and dodge events.
            if (targetValues == null || combatTarget == null)
            {
                return Deferred.Succeed(false);
            }

			var statName = accuracyStatName.GetValue(context);
			// An empty name gets no prefixes; otherwise the final name reads range type, then
			// damage type, then the base name.
			if(!string.IsNullOrEmpty(statName))
			{
				if (prependDamageTypeToAccuracy.GetValue(context))
				{
					statName = (string)context.scope["damageType"].GetGenericValue(context) + statName;
				}
				if(prependAttackRangeTypeToAccuracy.GetValue(context))
				{
					statName = (AttackRangeType)context.scope["attackRangeType"].GetGenericValue(context) + statName;
				}
			}
			// Accuracy acts directly as the hit chance, and the attack misses only when the roll
			// exceeds it.
			var hitRoll = (float)ownerValues[statName].GetGenericValue(context);
			hitRoll = FloatOperation.ApplyMultiple(context, hitRoll, accuracyOperations);
			var roll = Random.Range(0.0f, 1.0f);
			// Example: an accuracy of 0.9 misses on rolls above 0.9, about one time in ten, and an
			// accuracy of 1 or more never misses because the roll never exceeds 1.
			if (roll > hitRoll)
			{
				// The miss parameter is read once before animating, and the animation target is
				// resolved against a context holding only the attacker and this target.
				string parameterName = missAnimationParameter.GetValue(context);
				CATContext cloneC = new CATContext(owner, new List<GameObject> { target });
				missAnimationTarget.WithTargets(cloneC, delegate (GameObject mt)
				{
					Animator component = mt.GetComponent<Animator>();
					if (component != null)
					{
						if (component.HasParameter(parameterName))
						{
							component.SetTrigger(parameterName);
						}
					}
				});
				combatTarget.FireEvent("OnMiss", owner, context);
				if (item != null)
					item.FireEvent("OnAbilityMissed", combatTarget.gameObject, context);
				return Deferred.Succeed(false);
			}
			// An attack that passes the accuracy roll can still be dodged unless canDodge is off.
			var canDodge = (bool)context.scope["canDodge"].GetGenericValue(context);
			if(!canDodge)
			{
				return Deferred.Succeed(true);
			}
			statName = dodgeStatName.GetValue(context);
            if (!string.IsNullOrEmpty(statName))
            {
                if (prependDamageTypeToDodge.GetValue(context))
                {
                    statName = (string)context.scope["damageType"].GetGenericValue(context) + statName;
                }
                if (prependAttackRangeTypeToDodge.GetValue(context))
                {
                    statName = (AttackRangeType)context.scope["attackRangeType"].GetGenericValue(context) + statName;
                }
            }
            // The dodge stat comes from the defender's ValueHolder, and its name is built with its
            // own prefix settings.
            var defenseRoll = (float)targetValues[statName].GetGenericValue(context);
			defenseRoll = FloatOperation.ApplyMultiple(context, defenseRoll, dodgeOperations);
			roll = Random.Range(0.0f, 1.0f);
			// Example: with a fresh roll independent of the accuracy roll, a dodge of 0.2 succeeds
			// on rolls below 0.2, and a dodge of 0 never succeeds.
			if(roll < defenseRoll)
			{
				CATContext cloneC = new CATContext(owner, new List<GameObject> { target });
				dodgeAnimationTarget.WithTargets(cloneC, delegate (GameObject dt)
				{
					// Unlike the miss parameter, this one is read for each animated object, using
					// the original context rather than the cloned one.
					var parameterName = dodgeAnimationParameter.GetValue(context);
					Animator component2 = dt.GetComponent<Animator>();
					if (component2 != null)
					{
						if (component2.HasParameter(parameterName))
						{
							component2.SetTrigger(parameterName);
						}
					}
				});
				combatTarget.FireEvent("OnDodge", owner, context);
				if (item != null)
					item.FireEvent("OnAbilityDodged", combatTarget.gameObject, context);
				return Deferred.Succeed(false);
			}

			// Reaching this point means the attack passed both rolls and hits.
			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("accuracyStatName"));
			results.AddRange(ValidateField("prependDamageTypeToAccuracy"));
			results.AddRange(ValidateField("prependAttackRangeTypeToAccuracy"));
			results.AddRange(ValidateField("missAnimationTarget"));
			results.AddRange(ValidateField("missAnimationParameter"));
			results.AddRange(ValidateField("dodgeStatName"));
			results.AddRange(ValidateField("prependDamageTypeToDodge"));
			results.AddRange(ValidateField("prependAttackRangeTypeToDodge"));
			results.AddRange(ValidateField("dodgeAnimationTarget"));
			results.AddRange(ValidateField("dodgeAnimationParameter"));
			return results;
		}
    }
}
