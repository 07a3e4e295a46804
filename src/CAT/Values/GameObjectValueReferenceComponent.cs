using System;
using Random = UnityEngine.Random;
using UnityEngine;

namespace EldeVia.CAT.Values 
{
	/** A reference to a GameObject value, or an object that IS a GameObject value. **/
    [CATegory("Custom")]
	public class GameObjectValueReferenceComponent : ValueReferenceComponent<GameObject>
	{
	}
}
