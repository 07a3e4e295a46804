using UnityEngine;

namespace EldeVia.CAT.Values {
	/** Values of this type can be placed on actions and work torwards transforming CAT events according to their data Types. **/
	[CATegory("Generic")]
	public class ScriptableObjectValueComponent : CATGenericValueComponent<ScriptableObject>
	{
		
	}
}
