/*
 * A patrol point is a node in an NPC patrol graph, built from its child conditions and actions.
 * IsAvailable evaluates the child conditions to decide whether the point can be used. GetNext
 * checks the configured next points and picks one. Enter runs the actions that do not have the
 * Stop action type, waits a random delay, then stops those actions. Leave runs the Stop-typed
 * actions. Enter and Leave each return a Deferred that fires true when their coroutine ends, so
 * the caller can chain Enter, GetNext and Leave.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EldeVia;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.NPCs {

	/// <summary>
	/// FirstAvailable takes index 0 of the gathered available list; RandomAvailable picks uniformly
	/// from the whole available list.
	/// </summary>
	public enum PatrolPointSelectionType { FirstAvailable, RandomAvailable }

	[CATegory( "RPG/NPCs" )]
	[CATAllowSubObjects( typeof( CATCondition ), typeof( CATAction ) )]
	[CATAllowChildActionTypes( CATActionType.Else )]
	public class PatrolPoint : CATEventManager {
		
		[Tooltip( "Method of selecting the next patrol point." )]
		public PatrolPointSelectionType selectionType = PatrolPointSelectionType.FirstAvailable;

		[Tooltip( "List of next patrol points." )]
		public GameObjectListValue nextPatrolPoints;

		[Tooltip( "How many conditions must pass for this patrol point to be active." )]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;
		
		[Tooltip( "Minimum delay at this patrol point in seconds." )]
		public FloatValue minDelay;

		[Tooltip( "Maximum delay at this patrol point in seconds." )]
		public FloatValue maxDelay;

		public List<CATCondition> Conditions {
			get {
				return FilterChildren<CATCondition>( null, false );
			}
		}
		
		/// <summary>
		/// Enter and Leave split the child actions by the Stop action type, so each action falls
		/// into exactly one of these two lists.
		/// </summary>
		public List<CATAction> Actions {
			get {
				return FilterChildren<CATAction>( ( CATAction act ) => {
					return !act.HasActionType( CATActionType.Stop );
					}, false );
			}
		}
		
		public List<CATAction> LeaveActions {
			get {
				return FilterChildren<CATAction>( ( CATAction act ) => {
					return act.HasActionType( CATActionType.Stop );
					}, false );
			}
		}
		
		public Deferred IsAvailable( CATContext context ) {
			// Wraps the caller's context with this point's game object, so the conditions are
			// evaluated relative to this patrol point.
			context = new CATContext( context, gameObject );
			return CheckConditions( Conditions, context, new List<GameObject>(), evaluationRequirement );
		}
		
		/// <summary>
		/// Resolves to the chosen GameObject, or to null when nothing is available.
		/// </summary>
		public Deferred GetNext( CATContext context ) {
			List<GameObject> available = new List<GameObject>();
			List<GameObject> all = nextPatrolPoints.GetValue( context );

			List<Deferred> checks = new List<Deferred>();

			for ( int x = 0; x < all.Count; x++ ) {
				GameObject point = all[ x ];
				PatrolPoint next = point.GetComponent<PatrolPoint>();
				if ( next != null ) {
					// A point is appended only when its check's callback runs, so the available
					// list follows the order in which checks resolve.
					checks.Add( next.IsAvailable( context ).AddCallback( ( object res, object[] p ) => {
						if ( (bool)res ) {
							available.Add( point );
						}
						return res;
					} ) );
				} else {
					// An entry without a PatrolPoint has no conditions to check, so it is always
					// counted as available.
					available.Add( point );
				}
			}

			return Deferred.GatherResults( checks ).AddCallback( ( object res, object[] p ) => {
				if ( available.Count == 0 ) { return null; }
				switch ( selectionType ) {
					case PatrolPointSelectionType.FirstAvailable:
						return available[ 0 ];
					case PatrolPointSelectionType.RandomAvailable:
						// The integer overload excludes the upper bound: with 3 available points
						// the index is 0, 1 or 2.
						return available[ Random.Range( 0, available.Count ) ];
				}
				return null;
			} );
		}
		
		public Deferred Enter( CATContext context ) {
			Deferred dfrd = new Deferred();
			StartCoroutine( EnterCoroutine( context, dfrd ) );
			return dfrd;
		}
		
		IEnumerator EnterCoroutine( CATContext context, Deferred dfrd ) {
			List<CATAction> actions = Actions;
			bool continuous = false;
			for ( int x = 0; x < actions.Count; x++ ) {
				// If any action is continuous, the actions are started without waiting on them, so
				// the delay below bounds how long they run.
				if ( actions[ x ].IsContinuous ) {
					continuous = true;
				}
			}

			if ( !continuous ) {
				yield return RunActions( actions, context );
			} else {
				RunActions( actions, context );
			}
			
			float min = minDelay.GetValue( context );
			float max = maxDelay.GetValue( context );
			// The wait happens only when max is above zero. For example, min 2 and max 5 waits a
			// random 2 to 5 seconds; max 0 skips the wait.
			if ( max > 0 ) {
				float delay = Random.Range( min, max );
				yield return new WaitForSeconds( delay );
			}

			// Stops the Enter actions so continuous actions do not keep running after the stay
			// ends.
			StopTheseActions( actions );

			dfrd.Callback( true );
		}

		public Deferred Leave( CATContext context ) {
			Deferred dfrd = new Deferred();
			StartCoroutine( LeaveCoroutine( context, dfrd ) );
			return dfrd;
		}
		
		IEnumerator LeaveCoroutine( CATContext context, Deferred dfrd ) {
			List<CATAction> actions = LeaveActions;
			// Waits for the Stop-typed actions to finish before signalling the caller.
			yield return RunActions( actions, context );

			dfrd.Callback( true );
		}
	}
}
