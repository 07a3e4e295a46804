/*
 * Decides whether an attack gets through by rolling the defender's block chance, answering true
 * when the attack is not blocked and false when it is. DoCheck reads canBlock, damageType,
 * attackRangeType and an optional Item from the context scope. It looks up a stat on the single
 * target's ValueHolder, adjusts it with the configured operations and compares it against a random
 * roll. A block plays a trigger animation, raises OnBlock on the target's CombatManager (which
 * OnBlockTrigger listens for) and raises OnAbilityBlocked on the item when one is in scope.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using EldeVia.RPG.Inventory;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
	[CATDescription("Condition to determine if an attack is blocked. Typically used in Damage Application Stacks.",
		"blockStatName: The name of the block stat.",
		"prependDamageType: If on, the damage type will be prepended to the block stat name.",
		"prependAttackRangeType: If on, the attack range type will be prepended to the name of the block stat.",
		"animationTarget: The target to play animations on.",
		"animationParameter: The animation parameter to set on block.",
		"operations: Math operations to perform on the stat before rolling.")]
    [CATegory("Condition/RPG/Combat")]
    public class BlockCondition : CATCondition
    {
		[Tooltip("The name of the block stat.")]
		public StringValue blockStatName;
		[Tooltip("If on, the damage type will be prepended to the block stat name.")]
		public BoolValue prependDamageType;
		[Tooltip("If on, the attack range type will be prepended to the name of the block stat.")]
		public BoolValue prependAttackRangeType;
		[Tooltip("The target to play animations on.")]
		public CATarget animationTarget;
		[Tooltip("The animation parameter to set on block.")]
		public StringValue animationParameter;
		[Tooltip("Math operations to perform on the stat before rolling.")]
		public List<FloatOperation> operations;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			// The item is optional; without an "Item" scope entry no item event is raised on a
			// block.
			InventoryItem item = null;
			if(context.scope.ContainsKey("Item"))
				item = context.scope["Item"].GetGenericValue(context) as InventoryItem;
			bool canBlock = (bool)context.scope["canBlock"].GetGenericValue(context);
			// When blocking is disabled the attack passes straight through without a roll.
			if (!canBlock)
			{
				return Deferred.Succeed(true);
			}
			// Blocking is judged against exactly one target; any other count makes the check fail.
			if (context.targets.Count != 1)
				return Deferred.Succeed(false);
			var owner = context.owner;
			var target = context.targets[0];
			var targetValues = target.GetComponent<ValueHolder>();
			var combatTarget = target.GetComponent<CombatManager>();
			if (targetValues == null || combatTarget == null)
			{
				return Deferred.Succeed(false);
			}
			var statName = blockStatName.GetValue(context);
			if (!string.IsNullOrEmpty(statName))
			{
				// Prefixes are applied only to a non-empty name, and the range type goes in front
				// of the damage type, so the final name reads range type, then damage type, then
				// the base name; for example "Fire" and "Block" first become "FireBlock" and the
				// range name is then put before that.
				if (prependDamageType.GetValue(context))
				{
					statName = (string)context.scope["damageType"].GetGenericValue(context) + statName;
				}
				if(prependAttackRangeType.GetValue(context))
				{
					statName = (AttackRangeType)context.scope["attackRangeType"].GetGenericValue(context) + statName;
				}
			}
			var blockRate = 0.0f;
			// A missing stat leaves a base rate of 0, which the operations can still raise.
			if(targetValues.ContainsKey(statName))
			{
				blockRate = (float)targetValues[statName].GetGenericValue(context);
			}
			blockRate = FloatOperation.ApplyMultiple(context, blockRate, operations);
			var roll = UnityEngine.Random.value;
			// Example: a rate of 0.25 blocks on rolls below 0.25, while a rate of 0 never blocks
			// and a rate above 1 always does.
			if(roll < blockRate)
			{
				string cachedParameterName = this.animationParameter.GetValue(context);
				// The animation target is resolved against a fresh context holding only the
				// attacker and this one target, so it does not see other targets of the original
				// context.
				CATContext cloneC = new CATContext(owner, new List<GameObject> { target });
				this.animationTarget.WithTargets(cloneC, delegate (GameObject obj)
				{
					Animator component = obj.GetComponent<Animator>();
					if (component != null)
					{
						if (component.HasParameter(cachedParameterName))
						{
							component.SetTrigger(cachedParameterName);
						}
					}
				});
				combatTarget.FireEvent("OnBlock", owner, context);
				if (item != null)
					item.FireEvent("OnAbilityBlocked", combatTarget.gameObject, context);
				// Returning false here marks the attack as blocked.
				return Deferred.Succeed(false);
			}
			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("blockStatName"));
			results.AddRange(ValidateField("prependDamageType"));
			results.AddRange(ValidateField("prependAttackRangeType"));
			results.AddRange(ValidateField("animationTarget"));
			results.AddRange(ValidateField("animationParameter"));
			return results;
		}
    }
}
