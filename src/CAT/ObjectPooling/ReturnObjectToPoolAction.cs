/*
 * Returns every object picked out by the target to a named pool, all in one call to the object
 * pool service. Validate requires the target type to be something other than None and the pool
 * name to be set when it is a literal value.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Return to an object pool.
	/// </summary>
	/// <property name="poolName">The name of the pool to return the targets to.</property>
	/// <property name="target">The objects to return to the pool.</property>
	[CATDescription("Returns targeted object(s) back to an object pool.", new string[] {
		"poolName: The name of the pool to return the targets to.",
		"target: The objects to return to the pool."
	})]
	[CATegory("Action/ObjectPooling")]
	public class ReturnObjectToPoolAction : CATInstantAction
	{
		[Tooltip("The name of the pool to return the targets to.")]
		public StringValue poolName;
		[Tooltip("The objects to return to the pool.")]
		public CATarget target;

		protected override void DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				return;
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// All targets are resolved into one list first, so the service's list overload of
			// Return handles them in a single call.
			svc.Return(poolName.GetValue(context), target.GetTargets(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			vrs.AddRange(ValidateField("target"));
			// This check does not depend on whether the name is a reference, because the target
			// type is always known when editing.
			if (target.type == CATargetType.None)
				vrs.Add(ValidationResult.Error(this, "target", "Target must be set to something."));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			return vrs;
		}
    }
}
