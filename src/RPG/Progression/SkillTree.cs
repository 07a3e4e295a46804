using UnityEngine;
using UnityEngine.UI;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>Represents a skill tree that can be expanded by skill tree items.</summary>
	 */
	[CATAllowSubObjects(typeof(SkillTreeItem))]
	[CATegory("RPG/Progression")]
	public class SkillTree : CATComponent {
		/// <summary>
		/// Purchases are recorded under the tree's GameObject name, not this localized name, so
		/// changing the text does not affect saved items.
		/// </summary>
		[Tooltip("The name of the tree.")]
		/** <summary>The name of the tree.</summary> */
		public LocalizedValue treeName;
		[Tooltip("A description of the tree.")]
		/** <summary>The description of the tree.</summary> */
		public LocalizedValue description;
		[Tooltip("Icon to use for the tree.")]
		/** <summary>The icon of the tree.</summary> */
		public SpriteValue icon;
	}
}
