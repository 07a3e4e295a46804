/*
 * While running, listens for OnDeath on the CombatManager of each target. On a death, the
 * experience value is run through the operations and granted to every object in the death event's
 * context that has a ProgressionManager. Stop removes the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

using EldeVia.CAT;
using EldeVia.CAT.Values;

using R = EldeVia.RPG.Combat;

namespace EldeVia.RPG.Progression {

	[CATegory( "Action/RPG/Progression" )]
	[CATDescription( "Grant experience to the killer when target character dies.",
		"target: The character that will be killed.",
		"experience: The amount of experience to grant.",
		"operations: Mathmatical operations to perform on the experience value." )]
	public class GrantExperienceOnDeathBehavior : CATAction {

		[Tooltip( "The character that will be killed." )]
		public CATarget target;

		[Tooltip( "The character that will get the experience." )]
		public CATarget experienceTarget = new CATarget( CATargetType.Targeted );

		[Tooltip( "The amount of experience to grant." )]
		public IntegerValue experience;
		
		[Tooltip( "Mathmatical operations to perform on the experience value." )]
		public List<IntegerOperation> operations;

		/// <summary>
		/// Holds the subscriptions from the current run; Stop sets it back to null.
		/// </summary>
		List<EventSubscription> subs;

		public override Deferred Run( CATContext context ) {
			// A repeated Run while already running only calls the base, so no second set of
			// subscriptions causes double grants.
			if ( IsRunning ) {
				return base.Run( context );
			}

			Deferred ret = base.Run( context );

			subs = new List<EventSubscription>();

			target.WithTargets( context, ( GameObject obj ) => {
				R.CombatManager mgr = obj.GetComponent<R.CombatManager>();
				if ( mgr == null ) { return; }

				subs.Add( mgr.Subscribe( "OnDeath", ( CATEvent evt ) => {
					// The value is computed when the death happens, using the context captured at
					// Run, and the operations are applied in list order.
					int exp = experience.GetValue( context );
					exp = IntegerOperation.ApplyMultiple( context, exp, operations );
					// The receivers come from the death event's own context, not from the Run
					// context.
					evt.context.WithTargets( ( GameObject obj2 ) => {
						ProgressionManager pmgr = obj2.GetComponent<ProgressionManager>();
						if ( pmgr == null ) { return; }
						pmgr.GrantExperience( context, exp );
					} );
				} ) );
			} );

			return ret;
		}

		public override bool Stop() {
			if ( !IsRunning ) { return false; }

			// Every subscription made in Run is undone before the base stop.
			for ( int x = 0; x < subs.Count; x++ ) {
				subs[ x ].Unsubscribe();
			}
			subs = null;

			return base.Stop();
		}
			
		public override List<ValidationResult> Validate() {
			List<ValidationResult> bld = base.Validate();
			bld.AddRange( ValidateField( "target" ) );
			bld.AddRange( ValidateField( "experienceTarget" ) );
			bld.AddRange( ValidateField( "experience" ) );
			return bld;
		}
	}
}
