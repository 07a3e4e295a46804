/*
 * Two conditions that write ability targets into the shared newTargets list. The first always
 * appends its resolved targets and passes only if it found at least one. The second fills the list
 * only when it is empty, passing if it found any; otherwise it leaves the list alone and passes.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using UnityEngine;

namespace EldeVia.RPG.Abilities
{
	[CATegory("Condition/RPG/Abilities")]
	[CATDescription("Use this as a condition on an Effect Group only. It will reset the targets of the ability.", new string[] {
		"target: The new target(s) of the ability"
	})]
	public class SetAbilityTargetsCondition : CATCondition
	{
		[Tooltip("The new target(s) of the ability")]
		public CATarget target;

		public SetAbilityTargetsCondition() : base()
		{
		}

		protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets)
		{
			var lst = target.GetTargets(context);
			// Setup targets based on this context.
			newTargets.AddRange(lst);

			// Appends rather than replaces, so targets already in newTargets stay; e.g. 2 existing
			// plus 3 found gives 5 and success.
			return Deferred.Succeed(lst.Count > 0);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(this.ValidateField("target"));
			return results;
		}
	}

	[CATegory("Condition/RPG/Abilities")]
	[CATDescription("Use this as a condition on an Effect Group only. If there are no valid targets, it will reset the targets of the ability.", new string[] {
		"target: The new target(s) of the ability"
	})]
	public class SetDefaultAbilityTargetsCondition : CATCondition
	{
		[Tooltip("The new target(s) of the ability")]
		public CATarget target;

		public SetDefaultAbilityTargetsCondition() : base()
		{
		}

		protected override Deferred DoCheck(CATContext context, List<UnityEngine.GameObject> newTargets) 
		{
			// Acts as a fallback: when targets are already present it keeps them and succeeds
			// without resolving its own.
			if (newTargets.Count == 0)
			{
				var lst = target.GetTargets(context);
				// Setup targets based on this context.
				newTargets.AddRange(lst);

				return Deferred.Succeed(lst.Count > 0);
			}
			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(this.ValidateField("target"));
			return results;
		}
	}
}
