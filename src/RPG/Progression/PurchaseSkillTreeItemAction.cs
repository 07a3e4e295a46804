/*
 * Yield action that purchases every resolved tree item for every resolved target character.
 * Purchases go one after another, in target-then-item order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Purchase a skill tree item for a target.",
		"target: The character to purchase the skill tree item.",
		"treeItem: The skill tree item to purchase." )]
	public class PurchaseSkillTreeItemAction : CATYieldAction {

		[Tooltip( "The character to purchase the skill tree item." )]
		public CATarget target = new CATarget( CATargetType.Player );
		
		[Tooltip( "The skill tree item to purchase." )]
		public CATarget treeItem;

		protected override IEnumerator DoAction( CATContext context ) {
			// Both target lists are resolved once, before any purchase runs.
			List<GameObject> targets = target.GetTargets( context );
			List<GameObject> items = treeItem.GetTargets( context );
			for ( int tidx = 0; tidx < targets.Count; tidx++ ) {
				GameObject obj = targets[ tidx ];
				ProgressionManager mgr = obj.GetComponent<ProgressionManager>();
				if ( mgr == null ) { continue; }
				for ( int iidx = 0; iidx < items.Count; iidx++ ) {
					SkillTreeItem item = items[ iidx ].GetComponent<SkillTreeItem>();
					if ( item == null ) { continue; }
					// Each purchase is yielded in turn, so the next item starts only after the
					// coroutine resumes.
					yield return mgr.PurchaseSkillTreeItem( context, item );
				}
			}
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			bld.AddRange( ValidateField( "treeItem" ) );
			return bld;
		}
	}
}
