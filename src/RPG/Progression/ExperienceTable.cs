using System.Collections.Generic;
using EldeVia.Player;
using UnityEngine;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// An experience table that maps experience requirement to levels.
	/// </summary>
	[CreateAssetMenu( fileName = "ExperienceTable", menuName = "CAT/RPG/Experience Table", order = 1 )]
	public class ExperienceTable : CharacterProperty
	{
		/// <summary>
		/// A list of levels in ascending order.
		/// </summary>
		public List<TableLevel> levels;
	}
}
