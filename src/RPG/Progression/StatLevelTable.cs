using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>Describes progression by level for a given stat.</summary>
	 */
	[CreateAssetMenu(fileName = "StatLevelTable", menuName = "CAT/RPG/Stat Level Table", order = 1)]
	public class StatLevelTable : ScriptableObject {
		/** 
		 * <data name="levels">The list of values by level. Items after the last entry will continue to use the last entry.</data>
		 */
		public List<FloatValue> levels;
	}
}
