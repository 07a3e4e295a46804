/*
 * Specializes the list-length condition for string lists, starting its targetValue as a
 * StringListValue read from the Owner target.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class StringListValueLengthCondition : ListLengthCondition<string, StringListValue>
    {
        public StringListValueLengthCondition() : base()
        {
            targetValue = new StringListValue(CATargetType.Owner);
        }
    }
}
