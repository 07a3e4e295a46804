/*
 * Condition that reports whether the object pool service has a pool with the given name. The
 * answer is wrapped in an already-settled Deferred.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Checks if a pool exists.
	/// </summary>
	/// <property name="poolName">The name of the pool to check the existence of.</property>
	[CATDescription("Checks if a pool exists.", new string[] {
		"poolName: The name of the pool to check the existence of."
	})]
	[CATegory("Condition/ObjectPooling")]
	public class HasObjectPoolCondition : CATCondition
	{
		[Tooltip("The name of the pool to check the existence of.")]
		public StringValue poolName;
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				// A missing conductor gives a failed Deferred rather than a false result, so
				// callers can tell "no conductor" apart from "no pool".
				return Deferred.Fail(new System.Exception("Conductor not found"));
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// The lookup is synchronous, so the Deferred is returned already succeeded and holds a
			// bool.
			return Deferred.Succeed(svc.HasPool(poolName.GetValue(context)));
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
