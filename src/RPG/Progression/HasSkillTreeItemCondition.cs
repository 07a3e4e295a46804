/*
 * Checks whether target characters own given skill tree items. For each target holding a
 * ProgressionManager and each item object holding a SkillTreeItem, it counts one check, and a
 * match when the manager reports owning that item by tree name and item name.
 * EvaluationUtilities.Evaluate combines the two counts under evaluationRequirement, and the result
 * is returned as an already succeeded Deferred.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using UnityEngine.Events;

namespace EldeVia.RPG.Progression
{
	/// <summary>
	/// Check whether a character has a skill tree item.
	/// </summary>
	[CATegory("Condition/RPG/Progression"), CATDescription("Check if a character has a skill tree item.", new string[]
	{
		"target: The character to check.",
		"item: The skill tree item.",
		"evaluationRequirement: Number of checks that must succeed."
	})]
	public class HasSkillTreeItemCondition : CATCondition
	{
		[Tooltip("The character to check.")]
		public CATarget target = new CATarget(CATargetType.Player);

		[Tooltip("The skill tree item.")]
		public CATarget item = null;

		[Tooltip("Number of checks that must succeed.")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int total = 0;
			int match = 0;

			this.target.WithTargets( context, delegate ( GameObject obj )
			{
				ProgressionManager manager = obj.GetComponent<ProgressionManager>();

				if ( manager == null )
				{
					return;
				}

				this.item.WithTargets( context, delegate ( GameObject iobj )
				{
					SkillTreeItem siobj = iobj.GetComponent<SkillTreeItem>();
					
					if ( siobj == null )
					{
						return;
					}

					// Only pairs where both components exist are counted, so targets or items
					// without them neither pass nor fail. For example, 2 characters and 3 items
					// give a total of 6.
					++total;

					if ( manager.HasSkillTreeItem( siobj.Tree.name, siobj.name ) )
					{
						++match;
					}
				});
			});

			bool passed = EvaluationUtilities.Evaluate( evaluationRequirement, match, total );

			return Deferred.Succeed( passed );
		}

		public override List<ValidationResult> Validate()
		{
			List<ValidationResult> results = base.Validate();

			results.AddRange( ValidateField( "target" ) );
			results.AddRange( ValidateField( "item" ) );

			return results;
		}
	}
}
