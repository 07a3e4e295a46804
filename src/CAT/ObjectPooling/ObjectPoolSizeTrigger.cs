using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT.ObjectPooling
{
	/// <summary>
	/// An object pool trigger which checks the size of the pool against a value.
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
	[CATegory("Trigger/ObjectPooling")]
	public class ObjectPoolSizeTrigger : CATrigger
	{
		[Tooltip("The name of the pool to check the size of")]
		public StringValue poolName;
		[Tooltip("The size value to compare to")]
		public IntegerValue compareTo;
		[Tooltip("How to compare the size")]
		public ComparisonType comparisonType;
		[Tooltip("For a Range Comparison Type, set this to the range.")]
		public IntegerValue range;

		private ObjectPool pool;
		private CATContext cachedContext;

		// A second call while already listening only goes through the base, so the cached pool and
		// context are kept.
		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if (IsListening)
				return base.StartListening(context, callback);
			Deferred def = base.StartListening(context, callback);
			Conductor cond = Conductor.GetConductor();
			if (cond == null)
			{
				Debug.LogWarning("Conductor was not found while trying to Acquire Object From Pool.", gameObject);
				// Without a conductor, listening is undone so that Update never reads a null pool.
				StopListening();
				return def;
			}

			// The context is cached because Update has no context of its own, and compareTo and
			// range must be re-read each frame.
			cachedContext = context;
			IObjectPoolService svc = cond.GetLocalServiceByInterface<IObjectPoolService>();
			// Throws if the pool does not exist when listening starts, since GetPool has no
			// fallback.
			try
			{
				pool = svc.GetPool(poolName.GetValue(context));
			}
			catch
			{
				// Listening is undone so that Update never reads a null pool.
				StopListening();
				throw;
			}
			return def;
		}
		// Polls every frame while listening. It fires only when the comparison result changes:
		// true on entering, false on leaving.
		private void Update()
		{
			if (!IsListening)
				return;
			// compareTo and range are resolved each frame, so changes to referenced values take
			// effect at once.
			bool compare = ComparisonUtilities.Compare(comparisonType, pool.pool.Count, compareTo.GetValue(cachedContext), range.GetValue(cachedContext));
			if (!triggered && compare)
				Fire(true, pool.pool);
			else if (triggered && !compare)
				Fire(false, pool.pool);
		}
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("poolName"));
			vrs.AddRange(ValidateField("compareTo"));
			vrs.AddRange(ValidateField("range"));
			if (!poolName.IsReference && string.IsNullOrEmpty(poolName.value))
				vrs.Add(ValidationResult.Error(this, "poolName", "Pool Name must be set."));
			return vrs;
		}
	}
}
