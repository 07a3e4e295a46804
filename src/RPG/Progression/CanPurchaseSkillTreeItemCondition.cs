/*
 * Passes when enough character and skill-tree-item pairs can be purchased. Each target that has a
 * ProgressionManager is paired with each tree item that has a SkillTreeItem, and the manager is
 * asked asynchronously about every pair. The gathered booleans are counted as passes out of the
 * total and judged by evaluationRequirement.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Condition/RPG/Progression" )]
	[CATDescription( "Check if the target can purchase a skill tree item.",
		"target: The character to check for.",
		"treeItem: The tree item to check.",
		"evaluationRequirement: Number of checks that must succeed." )]
	public class CanPurchaseSkillTreeItemCondition : CATCondition {
		
		[Tooltip( "The character to check for." )]
		public CATarget target = new CATarget( CATargetType.Player );

		[Tooltip( "The tree item to check." )]
		public CATarget treeItem;
		
		[Tooltip( "Number of checks that must succeed." )]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets ) {
			List<Deferred> dlist = new List<Deferred>();

			target.WithTargets( context, ( GameObject obj ) => {
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { return; }
				treeItem.WithTargets( context, ( GameObject tobj ) => {
					SkillTreeItem item = tobj.GetComponent<SkillTreeItem>();
					if ( item == null ) { return; }
					// Two characters and three items give six checks; a pair missing either
					// component adds no check at all.
					dlist.Add( mgr.CanPurchaseTreeItem( context, item ) );
				} );
			} );

			return Deferred.GatherResults( dlist ).AddCallback( ( object res, object[] p ) => {
				List<object> obs = res as List<object>;
				int count = 0;
				for ( int x = 0; x < obs.Count; x++ ) {
					if ( (bool)obs[ x ] ) { count++; }
				}
				// Only true results count, so with Any, one purchasable pair out of six is enough.
				return EvaluationUtilities.Evaluate( evaluationRequirement, count, obs.Count );
			} );
		}
		
		/// <summary>
		/// Only target and treeItem are checked here, on top of the base validation.
		/// </summary>
		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			bld.AddRange( ValidateField( "treeItem" ) );
			return bld;
		}
	}
}
