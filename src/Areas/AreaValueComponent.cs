/*
 * Component that holds an Area value through the generic value component base.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.Areas
{
	public class AreaValueComponent : CATGenericValueComponent<Area>
	{
	}
}
