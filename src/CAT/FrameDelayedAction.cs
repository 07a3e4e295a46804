/*
 * Counts rendered frames instead of seconds, then runs its active child actions together and waits
 * for all of them to finish. The frame count is read once, when the action starts. Stop stops any
 * child still running, but there is no option to reset the wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATAllowSubObjects(typeof(CATAction))]
    [CATDescription("This action will run sub-actions after waiting a specified number of frames and will delay any sibling actions below it in a serial Action List", "duration: the number of frames to delay")]
    public class FrameDelayedAction : CATYieldAction
    {
        [Tooltip("The number of frames to delay")]
        public Values.IntegerValue framesToWait = new Values.IntegerValue(1);

        public List<CATAction> Actions
        {
            get
            {
                // get each action below, but only if it isn't deactivated
                var list = new List<CATAction>();
                // Uses the same filter as the seconds-based delay: direct children only, each with
                // a CATAction component and activeSelf true, rebuilt on each access.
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
            int count = framesToWait.GetValue(context);
            
            // Each yield of null resumes on the next frame, so a count of 3 starts the children
            // three frames after this action began. A count of 0 or less skips the wait entirely.
            for(int i = 0; i < count; ++i)
            {
                yield return null;
            }

            // The action may have been stopped during the wait; in that case the children are
            // never started.
            if( IsRunning )
            {
                List<Deferred> dlist = new List<Deferred>();
                List<CATAction> actions = Actions;
                for( int i = 0; i < actions.Count; ++i ) {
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
            
            results.AddRange( ValidateField( "framesToWait" ) );
            // Only an inline count is checked: 0 gives a warning and a negative count gives an
            // error.
            if( !framesToWait.IsReference && framesToWait.value == 0 ) {
				results.Add( ValidationResult.Warning( this, "duration", "Delay is set to 0, so this will not do anything." ) );
			}
            if( !framesToWait.IsReference && framesToWait.value < 0 ) {
                results.Add( ValidationResult.Error( this, "duration", "Delay must be greater than 0." ) );
            }

			return results;
        }
    }
}
