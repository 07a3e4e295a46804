/*
 * Runs its active child actions together after a wait measured in seconds, and finishes only once
 * all of them have finished. DoAction waits, checks that the action was not stopped in the
 * meantime, then starts every child from the Actions list and yields on their combined Deferred.
 * Stop takes the same path in reverse: when resetTimeOnStop is set it halts the stored coroutine,
 * then stops any child still running before the base stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATAllowSubObjects(typeof(CATAction))]
    [CATDescription("This action will run sub-actions after waiting a specified duration and will delay any sibling actions below it in a serial Action List", "duration: the duration in seconds to delay")]
    public class DelayedAction : CATYieldAction
    {
        [Tooltip("the duration in seconds to delay")]
        public Values.FloatValue duration = new Values.FloatValue(1.0f);
        [Tooltip("Stop the yield action if the delayed action stops early")]
        public bool resetTimeOnStop = false;

        /// <summary>
        /// The list is rebuilt on every access from the direct children only, so children added,
        /// removed or deactivated at runtime are seen by the next Run or Stop. A child without a
        /// CATAction, or with activeSelf false, is skipped.
        /// </summary>
        public List<CATAction> Actions
        {
            get
            {
                // get each action below, but only if it isn't deactivated
                var list = new List<CATAction>();
                for( int i = 0; i < transform.childCount; ++i ) {
                    var action = transform.GetChild( i ).GetComponent<CATAction>();
                    if( action == null )
                        continue;
                    if( action.gameObject.activeSelf == false )
                        continue;
                    list.Add( action );
                }
                return list;
            }
        }

        protected override IEnumerator DoAction( CATContext context )
        {
            // The duration is read once, when the wait begins. WaitForSeconds counts scaled time,
            // so a time scale of 0 holds the wait until the scale changes.
            yield return new WaitForSeconds( duration.GetValue( context ) );

            // we have to check if we're still running in case the delayed actions are still in the process of stopping.
            if( IsRunning )
            {
                List<Deferred> dlist = new List<Deferred>();
                List<CATAction> actions = Actions;
                for( int i = 0; i < actions.Count; ++i ) {
                    // All children start at once rather than one after another. GatherResults
                    // yields until every returned Deferred has completed.
                    dlist.Add( actions[i].Run( context ) );
                }
				yield return Deferred.GatherResults( dlist );
			}
        }

        public override bool Stop()
        {
            // if we're not running, do nothing.
            if( !IsRunning )
				return base.Stop();

            List<CATAction> actions = Actions;
			if( resetTimeOnStop ) {
				StopCoroutine( StoredAction );
			}
			for( int i = 0; i < actions.Count; ++i ) {
				if( actions[i].IsRunning ) {
					actions[i].Stop();
				}
			}
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange( ValidateField( "duration" ) );
            // A referenced duration is only known at runtime, so only an inline value is checked:
            // 0 gives a warning and a negative value gives an error.
            if( !duration.IsReference && duration.value == 0 ) {
				results.Add( ValidationResult.Warning( this, "duration", "Delay is set to 0, so this will not do anything." ) );
			}
            if( !duration.IsReference && duration.value < 0 ) {
                results.Add( ValidationResult.Error( this, "duration", "Delay must be greater than 0." ) );
            }

			return results;
        }
    }
}
