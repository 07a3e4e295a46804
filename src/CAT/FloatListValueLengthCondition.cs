/*
 * Specializes the list-length condition for float lists, starting its targetValue as a
 * FloatListValue read from the Owner target.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class FloatListValueLengthCondition : ListLengthCondition<float, FloatListValue>
    {
        public FloatListValueLengthCondition() : base()
        {
            targetValue = new FloatListValue(CATargetType.Owner);
        }
    }
}
