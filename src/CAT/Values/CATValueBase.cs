using System;

namespace EldeVia.CAT.Values
{
	/// <summary>
	/// The untyped base of every CATValue, so that values of any type fit one field (see
	/// CATValueContainer). A referenceTarget of type None means the value is held here; any other
	/// type names where the referenced value is read from.
	/// </summary>
	[Serializable]
	public class CATValueBase
	{
		public CATarget referenceTarget;
	}
}
