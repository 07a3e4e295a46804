using System;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** A reference to an integer value, or an object that Is an integer value. **/
    [CATegory("Custom")]
	public class IntegerValueReferenceComponent : ValueReferenceComponent<int>
	{
	}
}
