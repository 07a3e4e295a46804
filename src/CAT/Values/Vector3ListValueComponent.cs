/*
 * Vector3 list value component, shown under the Generic/List category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Generic/List")]
    public class Vector3ListValueComponent : CATGenericListValueComponent<Vector3>
    {
    }
}
