/*
 * Checks whether each target's StateMachine is currently in the named state, adds the targets that
 * are to newTargets, and succeeds if any were added.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{

	[CATegory("Condition/State Machine")]
	[CATDescription("Checks the target(s) State Machine to see if it's current State matches the specified state name.", new string[] { "target: The object(s) to check.", "stateName: The name of the State to check for." })]
	public class CurrentStateCondition : CATCondition
	{

		[Tooltip("The object(s) to check.")]
		public CATarget target;
		[Tooltip("The name of the State to check for.")]
		public StringValue stateName;

		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{

			// Baseline count, so only matches added by this check decide the result; entries
			// already in newTargets are left alone.
			int count = newTargets.Count;

			target.WithTargets(context, (obj) =>
			{

				StateMachine machine = obj.GetComponent<StateMachine>();

				// Targets without a StateMachine are skipped and neither match nor fail.
				if(machine == null)
				{
					return;
				}

				// The comparison is exact string equality, with stateName read again for each
				// target.
				if(machine.CurrentStateName == stateName.GetValue(context))
				{
					newTargets.Add(obj);
				}

			});

			if(newTargets.Count != count)
			{
				return Deferred.Succeed(true);
			}
			else
			{
				return Deferred.Succeed(false);
			}

		}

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

	}

}
