/*
 * Destroys a named object pool through the conductor's object pool service. Validate requires a
 * pool name whenever the name is a literal value.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Destroys an object pool.
	/// </summary>
	/// <property name="poolName">The name of the pool to destroy.</property>
	[CATDescription("Destroys an object pool.", new string[] {
		"poolName: The name of the pool to destroy."
	})]
	[CATegory("Action/ObjectPooling")]
	public class DestroyObjectPoolAction : CATInstantAction
	{
		[Tooltip("The name of the pool to destroy.")]
		public StringValue poolName;

		protected override void DoAction(CATContext context)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				return;
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// With ObjectPoolService, the pool is stopped, destroyed and removed from its
			// dictionary. An unknown name throws KeyNotFoundException from the dictionary indexer.
			svc.DestroyPool(poolName.GetValue(context));
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			return vrs;
		}
	}
}
