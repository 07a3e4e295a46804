using System;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** A reference to a float value, or an object that Is a float value. **/
    [CATegory("Custom")]
	public class FloatValueReferenceComponent : ValueReferenceComponent<float>
	{
	}
}
