/*
 * Looks up a named pool through the conductor's object pool service and assigns a new maximum size
 * to it. Validate rejects a literal maximum of zero or less and a literal empty name.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Set Maximum Object Pool Size.
	/// </summary>
	/// <property name="poolName">The name of the pool to set the size of</property>
	/// <property name="maximumSize">The maximum number of objects allowed in the pool.</property>
	[CATDescription("Sets the maximum size of an object pool.", new string[] {
		"poolName: The name of the pool to set the size of",
		"maximumSize: The maximum number of objects allowed in the pool."
	})]
	[CATegory("Action/ObjectPooling")]
	public class SetMaximumObjectPoolSizeAction : CATInstantAction
	{
		[Tooltip("The name of the pool to set the size of")]
		public StringValue poolName;
		[Tooltip("The maximum number of objects allowed in the pool.")]
		public IntegerValue maximumSize;

		protected override void DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				return;
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// With ObjectPoolService, GetPool indexes the dictionary directly, so an unknown name
			// throws KeyNotFoundException rather than returning null.
			ObjectPool pool = svc.GetPool(poolName.GetValue(context));
			// Only the field is assigned here; no objects are created or removed by this action.
			pool.maximumPoolSize = maximumSize.GetValue(context);
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			vrs.AddRange(ValidateField("maximumSize"));
			// Referenced sizes skip this check, so a value of 0 or less from a reference reaches
			// the pool unchecked.
			if (!maximumSize.IsReference && maximumSize.value <= 0)
				vrs.Add(ValidationResult.Error(this, "maximumSize", "Maximum Size must be greater than 0."));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			return vrs;
		}
	}
}
