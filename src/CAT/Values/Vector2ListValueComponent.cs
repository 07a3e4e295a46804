/*
 * Vector2 list value component, shown under the Generic/List category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT.Values
{
    [CATegory("Generic/List")]
    public class Vector2ListValueComponent : CATGenericListValueComponent<Vector2>
    {

    }
}
