/*
 * Turns the generic index lookup into a concrete action for ScriptableObject lists, with no added
 * behavior.
 */
using System;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    [CATegory("Action/Values/Lists")]
    public class GetScriptableObjectAtIndexAction : GetAtIndex<ScriptableObject, ScriptableObjectValue, ScriptableObjectListValue>
    {
    }
}
