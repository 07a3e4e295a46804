using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;
using EldeVia.RPG.Stats;

namespace EldeVia.RPG.Progression {
	/**
	 * <summary>Represents a single item in a skill tree.</summary>
	 */
	[CATAllowSubObjects(typeof(CATAction), typeof(CATCondition), typeof(SkillTreeItem))]
	[CATegory("RPG/Progression")]
	public class SkillTreeItem : CATComponent {
		[Tooltip("The name of the skill tree item.")]
		/** <summary>The name of the skill tree item.</summary> */
		public LocalizedValue itemName;
		[Tooltip("A description of the skill tree item.")]
		/** <summary>The description of the tree.</summary> */
		public LocalizedValue description;
		[Tooltip("Cost of the item in skill points.")]
		/** <summary>The cost of the item in skill points.</summary> */
		public IntegerValue skillPointCost;
		[Tooltip("Icon to use for the item.")]
		/** <summary>The icon of the item.</summary> */
		public SpriteValue icon;
		[Tooltip("How many conditions must pass to be allowed to buy this item.")]
		/** <summary>How many conditions must pass to buy this item.</summary> */
		public EvaluationRequirement conditionEvaluationRequirement = EvaluationRequirement.Any;

		/**
		 * <summary>Gets the list of conditions for this skill tree item.</summary>
		 * <returns>The list of conditions to show.</returns>
		 */
		public List<CATCondition> Conditions {
			// The children are filtered on each access rather than cached, so edits to the
			// hierarchy are seen at once.
			get { return FilterChildren<CATCondition>(); }
		}

		/**
		 * <summary>Gets the list of actions for this skill tree item.</summary>
		 * <returns>The list of actions to show.</returns>
		 */
		public List<CATAction> Actions {
			get { return FilterChildren<CATAction>(); }
		}

		/**
		 * <summary>Gets the tree that this item is a part of.</summary>
		 * <returns>The tree that this item is a part of or null.</returns>
		 */
		public SkillTree Tree {
			get {
				// The nearest SkillTree up the hierarchy owns this item; it is null when the item
				// is outside a tree.
				return GetComponentInParent<SkillTree>();
			}
		}

		/**
		 * <summary>Gets the list of prerequisite skill tree items.</summary>
		 * <returns>The list of prerequisites.</returns>
		 */
		public List<SkillTreeItem> Prerequisites {
			get {
				// Every SkillTreeItem above this one in the hierarchy is a prerequisite, not just
				// the direct parent. GetComponentsInParent includes this object itself, hence the
				// removal.
				List<SkillTreeItem> prerequisites = new List<SkillTreeItem>(GetComponentsInParent<SkillTreeItem>());
				prerequisites.Remove(this);
				return prerequisites;
			}
		}

		/**
		 * <summary>Determines whether or not a given buy can be purchased.</summary>
		 * <param name="context">The context to run with.</param>
		 * <param name="pm">The progression manager that buys the item.</param>
		 * <returns>A Deferred to check if a item can be bought.</returns>
		 */
		public Deferred CanGrant(CATContext context, ProgressionManager pm) {
			if(pm.skillPoints < skillPointCost.GetValue(context)) return Deferred.Succeed(false);

			//Check prerequisites.
			List<SkillTreeItem> prereqs = Prerequisites;
			SkillTree tree = Tree;
			for(int i = 0, n = prereqs.Count; i < n; ++i) {
				// Prerequisites are matched by GameObject name within the same tree, the same key
				// PurchaseSkillTreeItem records.
				if(!pm.HasSkillTreeItem(tree.name, prereqs[i].name)) return Deferred.Succeed(false);
			}

			// The conditions are applied last, after the cheap point and prerequisite checks have
			// passed, and conditionEvaluationRequirement decides how many must pass.
			return CheckConditions(Conditions, context, new List<GameObject>(), conditionEvaluationRequirement);
		}

		/**
		 * <summary>Grants a skill tree item.</summary>
		 * <param name="context">The context to run with.</param>
		 * <returns>A Deferred to grant the item.</returns>
		 */
		public Deferred Grant(CATContext context) {
			// Only direct CATAction children run. Nested SkillTreeItems are separate purchases.
			return RunActions(Actions, context);
		}
	}
}
