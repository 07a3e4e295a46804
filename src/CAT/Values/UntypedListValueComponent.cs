using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT.Values {
	/** Values of this type can be placed on actions and work torwards transforming CAT events according to their data Types. **/
	[CATegory("Generic/List")]
	public class UntypedListValueComponent : CATGenericListValueComponent<object>
	{
        private void Start()
        {
            // Guarantees a non-null list before anything reads or adds to it, replacing only a
            // missing list and keeping any assigned one.
            if (value == null) 
            {
                value = new List<object>();
            }
        }
    }

}
