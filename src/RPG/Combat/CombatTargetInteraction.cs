/*
 * Lets one character pick another as its combat target. When disableOnDeath is on, the interaction
 * is refused once the target's CombatManager reports it dead.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Interactions;
using UnityEngine;

namespace EldeVia.RPG.Combat
{
    [CATegory("RPG/Interaction")]
    public class CombatTargetInteraction : Interaction
    {
		[Tooltip("The character doing the targeting.")]
		public CATarget targeter;
		[Tooltip("The character to target.")]
		public CATarget target;
		[Tooltip("Whether to release the target when it dies.")]
		public BoolValue disableOnDeath = new BoolValue(true);

		public override Deferred CanInteract(CATContext context)
		{
			if (disableOnDeath.GetValue(context))
			{
				var t = target.First(context);
				// A missing target, or one without a CombatManager, is not refused here and falls
				// through to the base check.
				if(t != null)
				{
					var cm = t.GetComponent<CombatManager>();
					if (cm != null && !cm.IsAlive)
					{
						return Deferred.Succeed(false);
					}
				}
			}
			return base.CanInteract(context);
		}

        public override Deferred Interact(CATContext context)
		{
			var tr = targeter.First(context).GetComponent<CombatManager>();
			// A targeter without a CombatManager gets no target set, but the base interaction
			// still runs.
			if (tr != null)
			{
				tr.SetTarget(context, target.First(context));
			}
			return base.Interact(context);
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();
			results.AddRange(ValidateField("targeter"));
			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("disableOnDeath"));
			return results;
		}
	}
}
