/*
 * Specializes the list-length condition for ScriptableObject lists, starting its targetValue as a
 * ScriptableObjectListValue read from the Owner target.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class ScriptableObjectListValueLengthCondition : ListLengthCondition<ScriptableObject, ScriptableObjectListValue>
    {
        public ScriptableObjectListValueLengthCondition() : base()
        {
            targetValue = new ScriptableObjectListValue(CATargetType.Owner);
        }
    }
}
