using System;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** A reference to a string value, or an object that IS a string value. **/
    [CATegory("Custom")]
	public class StringValueReferenceComponent : ValueReferenceComponent<string>
	{
	}
}
