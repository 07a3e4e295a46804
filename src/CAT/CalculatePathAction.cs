/*
 * Requests paths from the conductor's pathing service for every start and end pairing and appends
 * each result to a Vector3 list value. Each FindPath call returns a Deferred, and a callback
 * copies that result into the list once it arrives. The coroutine ends immediately with a warning
 * when the conductor or the service is missing. Otherwise it waits until all the gathered
 * Deferreds have finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Calculate Path.
	/// </summary>
	/// <property name="start">Start position for the path.</property>
	/// <property name="end">End position for the path.</property>
	/// <property name="storeIn">Vector3 List Value to store the resulting path in.</property>
	/// <property name="clear">Clear the list first.</property>
	[CATDescription("Calculates a path and stores it in a Vector3 List Value.", new string[] {
		"start: Start position for the path.",
		"end: End position for the path.",
		"storeIn: Vector3 List Value to store the resulting path in.",
		"clear: Clear the list first."
	})]
	[CATegory("Action/Movement")]
	public class CalculatePathAction : CATYieldAction
	{
		[Tooltip("Start position for the ray.")]
		public CATargetPosition start;
		[Tooltip("End position for the ray.")]
		public CATargetPosition end;
		[Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
		public ValueReference storeIn;
		[Tooltip("Clear the list first.")]
		public BoolValue clear = new BoolValue(true);
		
		protected override IEnumerator DoAction(CATContext context)
		{
			// Without a conductor there is no pathing service, so the coroutine ends before any
			// path is requested.
			Conductor cond = Conductor.GetConductor();
			if(cond == null)
			{
				Debug.LogWarning("A conductor is required!", gameObject);
				yield break;
			}
			var psvc = cond.GetLocalServiceByInterface<AI.IPathingService>();
			if (psvc == null)
			{
				Debug.LogWarning("A pathing service is required!", gameObject);
				yield break;
			}
			// The clear flag is read here, before any callback runs, so every callback uses the
			// value from the start of the action.
			bool clr = clear.GetValue(context);
			// Every pending request is collected here so the yield at the end can wait for all of
			// them.
			List<Deferred> dlist = new List<Deferred>();
			start.WithPositions(context, delegate (Vector3 svect)
			{
				end.WithPositions(context, delegate (Vector3 evect)
				{
					dlist.Add(psvc.FindPath(svect, evect).AddCallback(delegate (object res, object[] p)
					{
						// The result is handled as a Stack, and AddRange takes its items in the
						// order the stack enumerates them, starting from the top.
						var stack = res as Stack<Vector3>;
						List<Vector3> list;
						if (clr)
						{
							list = new List<Vector3>();
							storeIn.SetValue(context, list);
						}
						else
						{
							list = storeIn.GetValue<List<Vector3>>(context);
						}
						list.AddRange(stack);
						// The result is returned unchanged so that later callbacks in the chain
						// receive it too.
						return res;
					}));
				});
			});
			// The action does not count as finished until every pending request has completed.
			yield return Deferred.GatherResults(dlist);
		}
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("start"));
			vrs.AddRange(ValidateField("end"));
			vrs.AddRange(ValidateField("storeIn"));
			vrs.AddRange(ValidateField("clear"));
			return vrs;
		}
	}
}
