/*
 * Runs one group of child actions when it starts and another group when it stops, and stays
 * running in between. Children are sorted into the two groups by action type and by name. Stop
 * stops the start group, runs the stop group, and resolves the run's Deferred only once every stop
 * action has finished.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
    [CATAllowSubObjects(typeof(CATAction))]
    [CATAllowChildActionTypes(CATActionType.Stop)]
	[CATDescription("Action to run other actions when it starts or finishes. Any actions underneath will be run at start unless they are marked as Stop Actions, in which case they will be run on stop.")]
	public class OnStartAndStopAction : CATAction {
		public override bool IsContinuous { get { return true; } }

		public List<CATAction> StartActions {
			get {
				// A start action has default action types and no "stop" anywhere in its name,
				// compared without regard to case.
				return FilterChildren<CATAction>( ( action ) => {
					if( action.name.ToLower().Contains( "stop" ) ) return false;
					if( action.actionTypes != default( CATActionType ) ) return false;
					return true;
				} );
			}
		}

		public List<CATAction> StopActions {
			get {
				// A child is a stop action if its types are exactly Stop or its name contains
				// "stop" in any case. For example, a default-typed child named "StopMusic" runs on
				// stop, not on start. A child with any other non-default type belongs to neither
				// group.
				return FilterChildren<CATAction>( ( action ) => {
					if( action.actionTypes == CATActionType.Stop ) return true;
					if( action.name.ToLower().Contains( "stop" ) ) return true;
					return false;
				} );
			}
		}

		CATContext context;
		public override Deferred Run( CATContext context ) {
			if( IsRunning ) return runDeferred;
			var ret			= base.Run( context );
			this.context    = context;
            var sActions    = StartActions;
            // Start actions are launched without waiting for them. This action's own Deferred
            // stays open until Stop.
            for( int i = 0; i < sActions.Count; ++i ) {
                sActions[i].Run( context );
            }

			return ret;
		}

		public override bool Stop() {
			if( !IsRunning ) return false;
			// store it so we dont run 2 stop things in a row
			var storedRun = runDeferred;
			runDeferred   = null;
			
			var sActions  = StartActions;
            // Start actions are stopped first, so they do not overlap with the stop group.
            for( int i = 0; i < sActions.Count; ++i ) {
                sActions[i].Stop();
            }
            sActions      = StopActions;
            List<Deferred> dlist = new List<Deferred>();
            for( int i = 0; i < sActions.Count; ++i ) {
                dlist.Add( sActions[i].Run(context) );
            }

			// storedRun is used here because runDeferred was cleared above. Stop returns true at
			// once, while completion is reported later, when the stop group finishes.
			Deferred.GatherResults( dlist ).AddBoth( ( result, args ) => {
				storedRun.Callback( true );
				return result;
			} );
			return true;
		}

		public override List<ValidationResult> Validate() {
			List<ValidationResult> results = base.Validate();
			if( StartActions.Count == 0 && StopActions.Count == 0 ) {
				results.Add( ValidationResult.Warning( this, "", "At least one start or stop action should be defined." ) );
			}
			var stopActions = StopActions;
            for( int i = 0; i < stopActions.Count; ++i ) {
                // Stop actions must finish for the run to complete, so continuous ones are
                // reported as errors.
                if( stopActions[i].IsContinuous ) {
					results.Add( ValidationResult.Error( this, "", "Stop actions can not be continuous. Please remove or reconfigure " + stopActions[i].name + "." ) );
				}
            }
			return results;
		}
	}
}
