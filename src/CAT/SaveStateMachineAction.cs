/*
 * Saves every State Machine among the resolved targets and finishes the action once all of the
 * saves have settled, logging any exception result.
 */
namespace EldeVia.CAT
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[CATegory("Action/Storage")]
	[CATDescription("Saves the targeted State Machine(s).",
		"target: The State Machine(s) to save.")]
	public class SaveStateMachineAction : CATAction
	{
		[Tooltip("The State Machine(s) to save.")]
		public CATarget target;

		public override Deferred Run(CATContext context)
		{
			if(IsRunning)
			{
				return base.Run (context);
			} 

			List<Deferred> dfrds = new List<Deferred>();

			Deferred deferred = base.Run (context);

			// Targets without a StateMachine component are skipped rather than failing the action.
			target.WithTargets(context, delegate(GameObject obj)
			{
				var sm = obj.GetComponent<StateMachine>();
				if(sm == null)
				{
					return;
				}
				dfrds.Add (sm.Save ());
			});

			// All saves are awaited together; an exception result is logged, and Stop is called
			// either way.
			Deferred.GatherResults (dfrds).AddBoth (delegate(object result, object[] args) 
			{
				if(result is Exception)
				{
					Debug.LogError(result);
				}
				Stop();
				return null;
			});

			return deferred;
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> ret = base.Validate();
			ret.AddRange(ValidateField("target"));
			if(target.type == CATargetType.None)
			{
				ret.Add(ValidationResult.Warning(this, "target", "No target is specified, nothing will happen."));
			}
			return ret;
		}
	}
}
