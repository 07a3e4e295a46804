using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// Checks the current size of an object pool.
	/// </summary>
	/// <property name="poolName">The name of the pool to check the size of.</property>
	/// <property name="compareTo">The size value to compare to.</property>
	/// <property name="comparisonType">How to compare the size.</property>
	/// <property name="range">For a Range Comparison Type, set this to the range.</property>
	[CATDescription("Checks the number of objects in a pool.", new string[] {
		"poolName: The name of the pool to check the size of.",
		"compareTo: The size value to compare to.",
		"comparisonType: How to compare the size.",
		"range: For a Range Comparison Type, set this to the range."
	})]
	[CATegory("Condition/ObjectPooling")]
	public class ObjectPoolSizeCondition : CATCondition
	{
		[Tooltip("The name of the pool to check the size of")]
		public StringValue poolName;
		[Tooltip("The size value to compare to")]
		public IntegerValue compareTo;
		[Tooltip("How to compare the size")]
		public ComparisonType comparisonType;
		[Tooltip("For a Range Comparison Type, set this to the range.")]
		public IntegerValue range;
		// Compares the pool's current pool.Count against compareTo, using range for range
		// comparisons.
		protected override Deferred DoCheck(CATContext context, List<GameObject> newTargets)
		{
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				return Deferred.Fail(new System.Exception("Conductor not found"));
			}

			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// Throws if the pool does not exist; check with HasObjectPoolCondition first when that
			// can happen.
			ObjectPool pool = svc.GetPool(poolName.GetValue(context));
			// range is read every time, even when comparisonType does not use it.
			return Deferred.Succeed(ComparisonUtilities.Compare(comparisonType, pool.pool.Count, compareTo.GetValue(context), range.GetValue(context)));
		}
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			vrs.AddRange(ValidateField("compareTo"));
			// range is validated whatever comparisonType is selected.
			vrs.AddRange(ValidateField("range"));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			return vrs;
		}
	}
}
