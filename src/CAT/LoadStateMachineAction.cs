/*
 * Loads one saved State Machine from local storage into a target object or into a copy of it. Run
 * builds the key path from the storage level plus the action's own key, passes it to the
 * registered IStorageService, and stops the action when that load settles. Validate warns about
 * settings that would make the load do nothing useful.
 */
namespace EldeVia.CAT
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using Storage;
	using Values;

	[CATegory("Action/Storage")]
	[CATDescription("Loads a single State Machine stored in a specified Storage Level using a specified Storage Key.",
		"storageLevel: The level of storage to load the State Machine from.", 
		"storageKey: The unique key the State Machine is stored under.", 
		"target: The State Machine template or target to set to the loaded State Machines.", 
		"parent: Object to parent the new State Machine to.", "overwrite: If true, the target will be overwritten with the loaded data. Otherwise a copy will be made.")]
	public class LoadStateMachineAction : CATAction
	{
		[Tooltip("The level of storage to load the State Machine from.")]
		public StorageLevel storageLevel = StorageLevel.Area;
		[Tooltip("The unique key the State Machine is stored under.")]
		public StringValue storageKey;
		[Tooltip("The State Machine template or target to set to the loaded State Machines.")]
		public GameObjectValue target;
		[Tooltip("Object to parent the new State Machine to.")]
		public CATarget parent;
		[Tooltip("If true, the target will be overwritten with the loaded data. Otherwise a copy will be made.")]
		public BoolValue overwrite;

		public override Deferred Run(CATContext context)
		{
			// A call while the action is already running goes straight to the base class and
			// starts no second load.
			if(IsRunning)
			{
				return base.Run (context);
			}
			Deferred deferred = base.Run (context);

			IStorageService storageService = Conductor.instance.GetLocalServiceByInterface<IStorageService> ();
			if(storageService == null)
			{
				Stop ();				
				return deferred;
			}
			
			// The level's context values come first and the action's key last; at Area level with
			// every service present the list is account, character, realm, area, key.
			List<string> keys = StorageUtilities.GenerateGenericStorageKeys (storageLevel);

			keys.Add (storageKey.GetValue (context));

			GameObject go = parent.First (context);
			Transform parentTransform = null;
			if (go != null) 
			{
				parentTransform = go.transform;
			}

			// With overwrite false, Load is asked to instantiate, which in LocalStorageService
			// clones the target under the parent and fills the clone; with overwrite true the
			// target itself takes the loaded state. Stop runs whether the load succeeds or fails.
			storageService.Load<StateMachine> (keys, target.GetValue (context), !overwrite.GetValue (context), parentTransform).AddBoth (delegate(object result, object[] args) 
			{
				Stop();
				return null;
			});

			return deferred;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> ret = base.Validate();
			ret.AddRange(ValidateField("storageKey"));
			ret.AddRange(ValidateField("target"));
			ret.AddRange(ValidateField("overwrite"));
			if(storageLevel == StorageLevel.None)
			{
				ret.Add(ValidationResult.Warning(this, "storageLevel", "None is an invalid Storage Level for loading, nothing will happen."));
			}
			// Referenced values are only known at run time, so the blank checks look at literal
			// values only.
			if(!storageKey.IsReference && String.IsNullOrEmpty (storageKey.value)) 
			{
				ret.Add(ValidationResult.Warning(this, "storageKey", "Storage Key is blank, which is probably not what you want."));
			}
			if(!target.IsReference && target.value == null) 
			{
				ret.Add(ValidationResult.Warning(this, "target", "Target is null, which is probably not what you want."));
			}
			return ret;
		}
	}
}
