/*
 * Succeeds when target resolves to at least one object, and then adds all of them to newTargets so
 * later steps can use them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{

	[CATegory("Condition/Target Management")]
	[CATDescription("Checks to see if there are any targets.", new string[] { "target: The object(s) to check the targets of." })]
	public class HasTargetsCondition : CATCondition
	{

		// Defaults to the Targeted type rather than None.
		[Tooltip("The object(s) to check the targets of.")]
		public CATarget target = new CATarget(CATargetType.Targeted);

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			List<GameObject> targets = target.GetTargets(context);

			if(targets.Count > 0)
			{
				newTargets.AddRange(targets);
				return Deferred.Succeed(true);
			}

			return Deferred.Succeed(false);

		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();
			results.AddRange(ValidateField(nameof(target)));
			return results;
		}

	}

}
