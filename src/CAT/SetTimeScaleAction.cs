/*
 * Changes Time.timeScale, either at once or by interpolating between the current scale and a
 * target over a duration, optionally looping or ping-ponging between the two. Run caches the
 * starting and target scales. Update moves timeScale each frame until a pass ends, and Stop
 * restores the starting scale when revertOnStop is set. With revertOnStop the action is continuous
 * and ends only when stopped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Sets Unity's native time scale to a value from 0.0f to 1.0f.")]
    public class SetTimeScaleAction : CATAction
    {
        [Tooltip("The value time scale should be set to. Cannot be less than 0")]
        public Values.FloatValue   value;
        [Tooltip("The new duration to set. 0 sets the time scale instantly while any value greater lerps it to the target time scale over duration.")]
        public Values.FloatValue   duration;
		[Tooltip("Used to determine the looping for the time scale value change.None: This action will not loop.Loop: This action will repeat infinitely.PingPong: This action will ping pong betwen the original timescale value and the new one.")]
        public LoopMode            mode;
		[Tooltip("If set to zero, it will loop infinitelty, otherwise it will loop a finite number of times.")]
		public Values.IntegerValue loopCount = new Values.IntegerValue( 0 );
		[Tooltip("If true, the original sime scale value will be restored when the action is stopped.")]
		public bool revertOnStop;

		public override bool IsContinuous {
			get {
				return revertOnStop;
			}
		}

		public override bool IsInstant {
			get {
				if( !revertOnStop ) {
					// && binds tighter than ||, so this is true when an inline duration is 0 or
					// when the mode is None. For example, mode None with a duration of 2 still
					// counts as instant.
					if( !duration.IsReference && duration.value == 0 || mode == LoopMode.None ) {
						return true;
					}
				}
				return false;
			}
		}

        LoopMode cachedMode;
        bool isMovingForward;
		int  cachedTotalLoops;

		int   elapsedLoops;
		float elapsed;
		float cachedOriginalTimescale;
		float cachedTimescale;
		float cachedDuration;
		public override Deferred Run( CATContext context )
		{
			if( IsRunning )
				return runDeferred;
			
			var ret                   = base.Run( context );
            
            // clean up;
            cachedOriginalTimescale   = Time.timeScale;
			cachedTimescale           = value.GetValue( context );
			cachedDuration            = duration.GetValue( context );
			elapsed                   = 0f;
            elapsedLoops              = 0;
            isMovingForward           = true;
            cachedTotalLoops          = loopCount.GetValue( context );
            cachedMode                = mode;

            // handle instantaneous scenario
            if( cachedDuration <= 0.0f || cachedMode == LoopMode.None ) {
                Time.timeScale = Mathf.Clamp( cachedTimescale, 0f, float.MaxValue );
                cachedMode = LoopMode.None;
                if( !revertOnStop )
                    Stop();
            }

			return ret;
		}

		void Update()
		{
            if( !IsRunning || cachedMode == LoopMode.None )
                return;
            // Progress advances by the fixed timestep on each frame instead of by scaled frame
            // time, so it keeps moving even while timeScale is 0. Mathf.Lerp clamps the fraction
            // to the range 0 to 1.
            elapsed += Time.fixedDeltaTime;
            Time.timeScale = Mathf.Lerp( isMovingForward ? cachedOriginalTimescale : cachedTimescale, 
                                         isMovingForward ? cachedTimescale : cachedOriginalTimescale, elapsed / cachedDuration );

            if( elapsed < cachedDuration )
				return;

            // A positive loop count limits the passes. In PingPong each direction counts as one,
            // so 2 goes to the target and back, then stops. A count of 0 never stops by itself.
            switch( mode ) {
                case LoopMode.Loop:
                    elapsed = 0f;
                    if( cachedTotalLoops > 0 ) {
                        elapsedLoops++;
                        if( elapsedLoops >= cachedTotalLoops ) {
                            Stop();
                        }
                    }
                    break;
                case LoopMode.PingPong:
                    elapsed = 0f;
                    isMovingForward = !isMovingForward;
                    if( cachedTotalLoops > 0 ) {
                        elapsedLoops++;
                        if( elapsedLoops >= cachedTotalLoops ) {
                            Stop();
                        }
                    }
                    break;
                case LoopMode.None:
                default:
                    Stop();
                    break;
            }
        }


        public override bool Stop()
        {
            if( !IsRunning )
                return base.Stop();
            // Without revertOnStop, the last scale written stays in effect after stopping.
            if( revertOnStop ) {
                Time.timeScale = cachedOriginalTimescale;
            }
			return base.Stop();
		}

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField( "value" ));
            
            // A negative value only gives a warning.
            if( value.value < 0f ) {
                results.Add( ValidationResult.Warning( this, "value", "Value must be greater than or equal to 0.0" ) );
            }

            return results;
        }
    }
}
