using UnityEngine;

namespace EldeVia.CAT
{
	/// <summary>
	/// Length condition over Vector3 lists, defaulting its target list to the owner.
	/// </summary>
	public class Vector3ListValueLengthCondition : Values.ListLengthCondition<Vector3,Values.Vector3ListValue>
	{
		public Vector3ListValueLengthCondition ()
		{
			this.targetValue = new Values.Vector3ListValue (CATargetType.Owner);
		}
	}
}
