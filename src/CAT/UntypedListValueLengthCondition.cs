/*
 * A length condition over an untyped list value, whose target value defaults to one read from the
 * owner.
 */
using UnityEngine;

namespace EldeVia.CAT
{
	public class UntypedListValueLengthCondition : Values.ListLengthCondition<object, Values.UntypedListValue>
	{
		public UntypedListValueLengthCondition ()
		{
			this.targetValue = new Values.UntypedListValue (CATargetType.Owner);
		}
	}
}
