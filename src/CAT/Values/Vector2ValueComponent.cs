/*
 * Single Vector2 value component, shown under the Generic category.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Generic")]
    public class Vector2ValueComponent : CATGenericValueComponent<Vector2>
    {
    }
}
