/*
 * Contract for a list source whose item count depends on the CAT context.
 */
using UnityEngine;

namespace EldeVia.CAT.Values {
	public interface ICATListDatasource {
		int Count(CATContext context);
	}
}
