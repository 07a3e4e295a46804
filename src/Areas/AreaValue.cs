/*
 * Serializable value wrapper holding an Area, built empty or around a given area.
 */
using System;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.Areas
{
	[Serializable]
	public class AreaValue : CATValue<Area>
	{
		public AreaValue() : base() {}
		public AreaValue(Area val) : base(val) {}
	}
}
