/*
 * Looks up a named pool through the conductor's object pool service and asks it to spawn a given
 * number of extra objects. Validate rejects a literal count of zero or less and a literal empty
 * pool name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Spawn additional objects in an object pool.
	/// </summary>
	/// <property name="poolName">The name of the pool to spawn additional objects for.</property>
	/// <property name="count">The number of objects to spawn.</property>
	[CATDescription("Adds more objects to an object pool.", new string[] {
		"poolName: The name of the pool to add objects to.",
		"count: The number of objects to add to the pool."
	})]
	[CATegory("Action/ObjectPooling")]
	public class SpawnObjectsInPoolAction : CATInstantAction
	{
		[Tooltip("The name of the pool to add objects to.")]
		public StringValue poolName;
		[Tooltip("The number of objects to add to the pool.")]
		public IntegerValue count;

		protected override void DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				return;
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// With ObjectPoolService, an unknown pool name throws KeyNotFoundException from the
			// dictionary lookup, so Spawn is never reached.
			ObjectPool pool = svc.GetPool(poolName.GetValue(context));
			// The count is read at run time, so a referenced value can differ each time the action
			// runs.
			pool.Spawn(count.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			vrs.AddRange(ValidateField("count"));
			// This rejects a literal count such as 0 or -3. A referenced count is only known at
			// run time and is not checked here.
			if (!count.IsReference && count.value <= 0)
				vrs.Add(ValidationResult.Error(this, "count", "Count must be greater than 0."));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			return vrs;
		}
	}
}
