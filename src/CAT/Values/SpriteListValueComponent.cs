using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT.Values {
	/** Values of this type can be placed on actions and work torwards transforming CAT events according to their data Types. **/
	[CATegory("Generic/List")]
	public class SpriteListValueComponent : CATGenericListValueComponent<Sprite>
	{
		
	}
}
