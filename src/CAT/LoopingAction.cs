/*
 * Repeats its child action list a set number of times, or until stopped, with an optional pause
 * between passes. Run records the context, starts listening on the first active child trigger, and
 * starts the RunLoop coroutine. Each pass starts the children through the base list and waits on
 * currentActionRun, which FinishedActions resolves when they are done. An optional first active
 * child condition is checked before or after each pass, and a false result ends the loop. Stop
 * halts the coroutine before the base list stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Will loop any number of Actions a number of times depending on the parameters.", "delay: The delay between loops in seconds.", "loops: The number of loops to perform. A value of 0 will loop an infinite number of times.", "checkAtBeginning: Should the loop check the optional condition at the start or end of the loop.")]
    public class LoopingAction : ActionList
    {
        [Tooltip("The delay between loops in seconds.")]
        public Values.FloatValue  delay;
        [Tooltip("Should be a value greater than or equal to 0.")]
        public Values.IntegerValue loops;
        [Tooltip("Should the loop check the optional condition at the start or end of the loop.")]
        public Values.BoolValue   checkAtBeginning;

        /// <summary>
        /// Returns only the first direct child that has a CATrigger and is itself active; any later
        /// triggers are ignored. A null result means no trigger can stop the loop.
        /// </summary>
        public CATrigger Trigger {
            get {
                for( int i = 0; i < transform.childCount; ++i ) {
                    var t = transform.GetChild( i ).GetComponent<CATrigger>();
                    if( t == null )                 continue;
                    if( t.gameObject.activeSelf == false )  continue;
                    return t;
                }
                return null;
            }
        }

        /// <summary>
        /// Follows the same rule as Trigger: the first active direct child with a CATCondition
        /// wins.
        /// </summary>
        public CATCondition Condition {
            get {
                for( int i = 0; i < transform.childCount; ++i ) {
                    var c = transform.GetChild( i ).GetComponent<CATCondition>();
                    if( c == null ) continue;
                    if( !c.gameObject.activeSelf ) continue;
                    return c;
                }
                return null;
            }
        }

        Deferred  currentActionRun;
        int       loopCount;
        Coroutine coroutine;
        float     delayTime;
        public override Deferred Run( CATContext context )
        {
            this.context = context;

            // A second Run while looping returns the Deferred of the current run instead of
            // restarting the count.
            if( IsRunning ) {
                return runDeferred;
            }
            
            runDeferred = new Deferred();
            Deferred dfrd = runDeferred;
            
            // A trigger firing with a true state stops the whole loop, even in the middle of a
            // pass.
            if( Trigger != null ) Trigger.StartListening( context, ( trigger, state, ttargets ) => {
                if( state ) Stop();
            });
            loopCount = 0;
            // A negative delay logs an error, pauses the editor through Debug.Break, and stops
            // this action.
            if( delay.GetValue( context ) < 0.0f ) {
                Debug.LogError( "Delay Value must be greater than or equal to 0.", this );
                Debug.Break();
                Stop();
            }

            delayTime   = delay.GetValue( context );
            coroutine   = StartCoroutine( RunLoop() );

            return dfrd;
        }

        IEnumerator RunLoop() {
            CATCondition cond = Condition;
            // The flag and the loop total are read once per run, so changing them while the loop
            // runs has no effect until the next Run.
            bool checkAtBegin               = checkAtBeginning.GetValue( context );
            int  totalLoops                 = loops.GetValue( context );

            // A total of 0 means loop forever, so only a negative total is rejected here.
            if( totalLoops < 0 ) {
                Stop();
                yield break;
            }

            while( IsRunning ) {
                if( cond != null && checkAtBegin ) {
                    // Each check gets a fresh copy of the context and an empty target list. Its
                    // Deferred result is cast straight to bool.
                    var cdfrd = cond.Check( new CATContext( context ),  new List<GameObject>() );
                    yield return cdfrd;
                    if( ( bool )cdfrd.result == false ) {
                        Stop();
                        break;
                    }
                }

                // A new Deferred for each pass lets the coroutine wait until FinishedActions
                // reports that the children are done.
                currentActionRun    = new Deferred();
                StartActions();
                yield return currentActionRun;

                // The pause follows every pass, including the last one, and it comes before the
                // end-of-pass condition check.
                if( delayTime > 0 ) {
                    yield return new WaitForSeconds( delayTime );
                }
                
                if( cond != null && !checkAtBegin ) {
                    var cdfrd = cond.Check( new CATContext( context ), new List<GameObject>() );
                    yield return cdfrd;
                    if( ( bool )cdfrd.result == false ) {
                        Stop();
                        break;
                    }
                }

                loopCount++;
                // Example with loops set to 2: after the first pass loopCount is 1, so looping
                // continues. After the second pass it is 2, which meets the total and stops the
                // loop. With 0 this test never passes.
                if( totalLoops != 0 && loopCount >= totalLoops ) {
                    Stop();
                    break;
                }
            }
        }

        public override bool Stop()
        {
            if( coroutine != null ) {
                StopCoroutine( coroutine );
                coroutine = null;
            }
            return base.Stop();
        }

        protected override void FinishedActions()
        {
            Deferred d = currentActionRun;
            // The field is cleared before the callback, so a repeated finish report for the same
            // pass finds nothing to resolve.
            currentActionRun = null;
            if( d != null )
                d.Callback( true );
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange( ValidateField( "loops" ) );
            results.AddRange( ValidateField( "delay" ) );
            results.AddRange( ValidateField( "checkAtBeginning" ) );
            
            if( !delay.IsReference && delay.value < 0.0f ) {
                results.Add( ValidationResult.Error( this, "delay", "You cannot have a negative number of time." ) );
            }

            var acts = Actions;
            // Each pass waits for its children to finish, so a continuous child is reported as an
            // error.
            for( int i = 0; i < acts.Count; ++i ) {
                if(acts[i].IsContinuous) {
                    results.Add( ValidationResult.Error( this, "actions", "Looping Action's children can not be continuous. Please remove or check settings of " + acts[i].name + "." ) );
                }
            }

            return results;
        }
    }
}
