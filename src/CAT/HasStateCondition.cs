/*
 * Searches each target and its children, inactive ones included, for State components and tests
 * their names against stateName. Both counts are over States, not targets: totalMatches is every
 * State found and succeedCount is those whose name matches, and evaluationRequirement turns them
 * into the result. Nothing is added to newTargets.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{

	[CATegory("Condition/State Machine")]
	[CATDescription("Checks to see if the target(s) contain a State with a specified name.", new string[] { "target: The object(s) to check for the State.", "stateName: The name of the State to check for.", "evaluationRequirement: Parameters for if the evaluation passes or fails." })]
	public class HasStateCondition : CATCondition
	{

		[Tooltip("The object(s) to check for the State.")]
		public CATarget target;
		[Tooltip("The name of the State to check for.")]
		public StringValue stateName;
		[Tooltip("Parameters for if the evaluation passes or fails.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		public override List<ValidationResult> Validate()
		{

			List<ValidationResult> results = base.Validate();

			results.AddRange(ValidateField(nameof(target)));
			results.AddRange(ValidateField(nameof(stateName)));

			if(target.type == CATargetType.None)
			{
				results.Add(ValidationResult.Warning(this, nameof(target), "No target is specified, nothing will happen."));
			}

			if(string.IsNullOrEmpty(stateName.value))
			{
				results.Add(ValidationResult.Warning(this, nameof(stateName), "No stateName is specified, nothing will happen."));
			}

			return results;

		}

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			List<GameObject> targets = target.GetTargets(context);

			int totalMatches = 0;
			int succeedCount = 0;

			foreach(GameObject gameObject in targets)
			{

				State[] states = gameObject.GetComponentsInChildren<State>(true);
				if(states == null || states.Length == 0)
				{
					continue;
				}

				// Example: two targets with 3 and 2 States, one of them named as asked, give
				// totalMatches 5 and succeedCount 1, so Any and One pass while All and None fail.
				totalMatches += states.Length;

				foreach(State state in states)
				{
					if(state.name == stateName.GetValue(context))
					{
						succeedCount++;
					}
				}

			}

			// All also passes when no States were found at all, since 0 equals 0; any requirement
			// not handled below gives false.
			switch(evaluationRequirement)
			{

				case EvaluationRequirement.All:
					return Deferred.Succeed(totalMatches == succeedCount);

				case EvaluationRequirement.Any:
					return Deferred.Succeed(succeedCount > 0);

				case EvaluationRequirement.None:
					return Deferred.Succeed(succeedCount == 0);

				case EvaluationRequirement.One:
					return Deferred.Succeed(succeedCount == 1);

				default:
					return Deferred.Succeed(false);

			}

		}

	}

}
