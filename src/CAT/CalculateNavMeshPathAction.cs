/*
 * Computes a path over Unity's NavMesh between positions and stores the path's corner points in a
 * Vector3 list value. DoAction reads the area mask and clear flag once, then tries every pairing
 * of a start position with an end position. Each pairing that finds a path writes its corners into
 * the list held by storeIn. Validate adds each field's own checks to the base results.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	/// <summary>
	/// Calculate NavMesh path.
	/// </summary>
	/// <property name="start">Start position for the path.</property>
	/// <property name="end">End position for the path.</property>
	/// <property name="storeIn">Vector3 List Value to store the resulting path in.</property>
	/// <property name="areaMask">Defines which NavMesh areas are allowed. Defaults to all.</property>
	/// <property name="clear">Clear the list first.</property>
	[CATDescription("Calculates a path along the NavMesh and stores it in a Vector3 List Value.", new string[] {
		"start: Start position for the path.",
		"end: End position for the path.",
		"areaMask: Defines which NavMesh areas are allowed. Defaults to all.",
		"storeIn: Vector3 List Value to store the resulting path in.",
		"clear: Clear the list first."
	})]
	[CATegory("Action/Movement")]
	public class CalculateNavMeshPathAction : CATInstantAction
	{
		[Tooltip("Start position for the ray.")]
		public CATargetPosition start;
		[Tooltip("End position for the ray.")]
		public CATargetPosition end;
		[Tooltip("Vector3 List Value to store the resulting path in.")]
		public ValueReference storeIn;
		[Tooltip("Defines which NavMesh areas are allowed. Defaults to all.")]
		public IntegerValue areaMask = new IntegerValue(-1);
		[Tooltip("Clear the list first.")]
		public BoolValue clear = new BoolValue(true);

		protected override void DoAction(CATContext context)
		{
			int mask = areaMask.GetValue(context);
			// One NavMeshPath is shared by every pairing, because each CalculatePath call
			// overwrites its corners.
			NavMeshPath path = new NavMeshPath();
			bool clr = clear.GetValue(context);
			// The nested callbacks run the inner body once per pair, so with 2 start and 3 end
			// positions there are 6 path calculations.
			start.WithPositions(context, delegate (Vector3 svect)
			{
				end.WithPositions(context, delegate (Vector3 evect)
				{
					// When no path is found for a pair, the stored list is left untouched.
					if(NavMesh.CalculatePath(svect, evect, mask, path))
					{
						List<Vector3> list;
						// With clear on, each successful pair stores a new list, so the value ends
						// up holding only the corners of the last pair that found a path.
						if(clr)
						{
							list = new List<Vector3>();
							storeIn.SetValue(context, list);
						}
						else
						{
							// With clear off, the existing list is read from storeIn and corners
							// are appended to it.
							list = storeIn.GetValue<List<Vector3>>(context);
						}
						list.AddRange(path.corners);
					}
				});
			});
		}
		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> vrs = base.Validate();
			vrs.AddRange(ValidateField("start"));
			vrs.AddRange(ValidateField("end"));
			vrs.AddRange(ValidateField("areaMask"));
			vrs.AddRange(ValidateField("storeIn"));
			vrs.AddRange(ValidateField("clear"));
			return vrs;
		}
	}
}
