/*
 * Entry in a weighted loot table. It carries a weight, a display icon and a pickup prefab; its
 * child conditions decide whether it is available and its child actions decide its effect. Tables
 * call CanLoot to filter entries, GetItems to expand a chosen entry into concrete items, and Grant
 * to run its actions. Subclasses override GetItems or Grant to change what a roll produces.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.RPG.Loot
{
	[CATegory("RPG/Loot", 0, 1)]
	[CATAllowSubObjects (typeof(CATAction), typeof(CATCondition))]
	public class LootTableItem : CATComponent
	{
		[Tooltip("The weight of this item in the table.")]
		public FloatValue weight;

		[Tooltip("An icon to use when displaying the item.")]
		public SpriteValue icon;

		[Tooltip("A prefab to use as a pickup / placed item.")]
		public GameObjectValue pickupItemPrefab;

		[Tooltip("How many conditions must succeed in order for this item to be available in the table.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		public List<CATCondition> Conditions {
			get {
				return FilterChildren<CATCondition> ();
			}
		}

		public List<CATAction> Actions {
			get {
				return FilterChildren<CATAction> ();
			}
		}

		public virtual Deferred CanLoot (CATContext context)
		{
			// Child conditions are combined according to evaluationRequirement; the fresh list
			// only absorbs any targets the conditions pass on, and is then discarded.
			return CheckConditions (Conditions, context, new List<GameObject> (), evaluationRequirement);
		}

		public virtual Deferred GetItems (CATContext context)
		{
			// By default a chosen entry yields just itself.
			return Deferred.Succeed (new List<LootTableItem> () { this });
		}

		public virtual Deferred Grant (CATContext context)
		{
			return RunActions (Actions, context);
		}

		public override List<ValidationResult> Validate ()
		{
			List<ValidationResult> results = base.Validate ();

			results.AddRange (ValidateField ("weight"));
			results.AddRange (ValidateField ("icon"));
			results.AddRange (ValidateField ("pickupItemPrefab"));

			return results;
		}
	}

	[System.Serializable]
	public class LootTableItemValue : CATValue<LootTableItem>
	{
	}
}
