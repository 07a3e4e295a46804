/*
 * Specializes the list-length condition for integer lists, starting its targetValue as an
 * IntegerListValue read from the Owner target.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class IntegerListValueLengthCondition : ListLengthCondition<int, IntegerListValue>
    {
        public IntegerListValueLengthCondition() : base()
        {
            targetValue = new IntegerListValue(CATargetType.Owner);
        }
    }
}
