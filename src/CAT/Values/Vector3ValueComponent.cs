/*
 * Single Vector3 value component, shown under the Generic category.
 */
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Generic")]
    public class Vector3ValueComponent : CATGenericValueComponent<Vector3>
    {
    }
}
