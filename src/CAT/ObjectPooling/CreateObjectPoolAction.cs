/*
 * Creates a named object pool through the conductor's object pool service, using values read from
 * the action's fields. If no conductor is found, it logs a warning and does nothing. Validate
 * rejects an empty pool name, a missing prefab and a maximum size of zero or less. Those checks
 * apply only when a field holds a literal value, because a referenced value is known only at run
 * time.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Create an object pool.
	/// </summary>
	/// <property name="poolName">The name of the pool to create.</property>
	/// <property name="prefab">The prefab to use for the pool.</property>
	/// <property name="minimumPoolSize">The minimum number of objects in the pool.</property>
	/// <property name="maximumPoolSize">The maximum number of objects in the pool.</property>
	[CATDescription("Creates a brand new object pool.", new string[] {
		"poolName: The name of the pool to create.",
		"prefab: The prefab to use for the pool.",
		"minimumPoolSize: The minimum number of objects in the pool.",
		"maximumPoolSize: The maximum number of objects in the pool."
	})]
	[CATegory("Action/ObjectPooling")]
	public class CreateObjectPoolAction : CATInstantAction
	{
		[Tooltip("The name of the pool to create.")]
		public StringValue poolName;
		[Tooltip("The prefab to use for the pool.")]
		public GameObjectValue prefab;
		[Tooltip("The minimum number of objects in the pool.")]
		public IntegerValue minimumPoolSize;
		[Tooltip("The maximum number of objects in the pool.")]
		public IntegerValue maximumPoolSize;

		protected override void DoAction(CATContext context)
		{
			// When no conductor exists, the action logs a warning and returns without creating a
			// pool.
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				return;
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// With ObjectPoolService, this makes a new child GameObject carrying an ObjectPool
			// component and stores it under the given name. A second pool with the same name
			// replaces the earlier dictionary entry.
			svc.CreatePool(poolName.GetValue(context), prefab.GetValue(context), minimumPoolSize.GetValue(context), maximumPoolSize.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			vrs.AddRange(ValidateField("prefab"));
			vrs.AddRange(ValidateField("minimumPoolSize"));
			vrs.AddRange(ValidateField("maximumPoolSize"));
			// A literal maximum of 0 is rejected, while the minimum size gets no range check here.
			if (!maximumPoolSize.IsReference && maximumPoolSize.value <= 0)
				vrs.Add(ValidationResult.Error(this, "maximumPoolSize", "Maximum Pool Size must be greater than 0."));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			if (!prefab.IsReference && prefab.value == null)
				vrs.Add(ValidationResult.Error(this, "prefab", "Prefab must be set."));
			return vrs;
		}
	}
}
