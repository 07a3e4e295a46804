/*
 * Generic base for actions that recolor components on targeted objects along a gradient, either at
 * once or over a duration with optional looping. Run records each target component's original
 * color through the abstract ExtractColorFromComponent. Update then writes gradient colors each
 * frame through SetColorToComponent, and Stop can write the recorded colors back. T is the
 * component type that subclasses use as the key for stored colors. With revertOnStop the action is
 * continuous and holds its color until stopped; otherwise it is instant and stops itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATDescription("Sets the color to the specified Type in the name.", "target: The object to change the color of.", "duration: How long the color change should take. 0 is instant.", "gradient: The colors to set the targeted object's color to.", "curve: Used to modify how the gradient is evaluated.")]
    public abstract class SetColorAction<T> : CATAction
    {
		[Tooltip("The object to change the color of.")]
		public CATarget               target;
        [Tooltip("How long the color change should take. 0 is instant.")]
        public Values.FloatValue      duration;
        [Tooltip("The colors to set the targeted object's color to.")]
        public Gradient               gradient;
		[Tooltip("Used to modify how the gradient is evaluated.")]
		public AnimationCurve         curve = AnimationCurve.Linear( 0f, 0f, 1f, 1f ); 
		[Tooltip("Used to determine the looping for the color action value change.None: This action will not loop.Loop: This action will repeat infinitely.PingPong: This action will ping pong betwen colors on the gradient.")]
        public LoopMode               mode;
		[Tooltip("If set to zero, it will loop infinitelty, otherwise it will loop a finite number of times.")]
		public Values.IntegerValue    loopCount = new Values.IntegerValue( 0 );
		[Tooltip("If true, the original light color value will be restored when the action is stopped.")]
		public bool                   revertOnStop;
		/// <summary>
		/// Filled during Run by the subclass; only components recorded here are recolored or
		/// reverted. Stop sets it to null.
		/// </summary>
		protected Dictionary<T, Color> originalComponents;

		public override bool IsContinuous {
			get {
				return revertOnStop;
			}
		}

		public override bool IsInstant {
			get {
				return !revertOnStop;
			}
		}

		LoopMode cachedMode;
		bool isMovingForward;
		int  cachedTotalLoops;

		int   elapsedLoops;
		float cachedDuration;
		float elapsed;
		public override Deferred Run( CATContext context )
		{
			if( IsRunning )
				return runDeferred;

			var ret              = base.Run( context );

			// clean up;
			elapsed              = 0.0f;
			elapsedLoops         = 0;
			isMovingForward      = true;
			originalComponents   = new Dictionary<T, Color>();
			
			// The loop count, duration and mode are read once per run.
			cachedTotalLoops     = loopCount.GetValue(context);
			cachedDuration       = duration.GetValue( context );
			cachedMode           = mode;
			// store original color
			target.WithTargets( context, ( obj ) => {
				ExtractColorFromComponent(obj);
			} );

			// handle instaneous scenario
			if( cachedDuration <= 0.0f ) {
				foreach( var kvp in originalComponents ) {
					SetColorToComponent( kvp.Key, gradient.Evaluate( 1.0f ) );
				}
				if( !revertOnStop )
					Stop();
			}

			return ret;
		}

		void Update()
		{
			if( !IsRunning || cachedDuration <= 0.0f )
				return;

			elapsed += Time.deltaTime;
			foreach( var kvp in originalComponents ) {
				// Forward passes evaluate at elapsed divided by duration, and backward passes at
				// the remaining fraction. For example, with a duration of 2 and elapsed 0.5,
				// forward uses 0.25 and backward uses 0.75. Each value is shaped by the curve
				// before the gradient lookup.
				SetColorToComponent( kvp.Key, isMovingForward ? gradient.Evaluate( curve.Evaluate( elapsed / cachedDuration ) ) : gradient.Evaluate( curve.Evaluate( ( cachedDuration - elapsed ) / cachedDuration ) ) );
			}
			if( elapsed < cachedDuration )
				return;

			// A pass ends once elapsed reaches the duration. A positive loop count limits the
			// passes: with 3 in Loop mode the gradient plays three times. In PingPong each
			// direction counts, so 3 means forward, back, forward. A count of 0 never stops by
			// itself.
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
					elapsed          = 0f;
					isMovingForward  = !isMovingForward;
					if( cachedTotalLoops > 0 ) {
						elapsedLoops++;
						if( elapsedLoops >= cachedTotalLoops ) {
							Stop();
						}
					}
					break;
				case LoopMode.None:
				default:
					// With revert on, the end colour is held until the action is stopped.
					if( !revertOnStop )
						Stop();
					break;
			}
		}

		public override bool Stop()
		{
			if( !IsRunning )
				return base.Stop();

			// Original colors are restored only when revertOnStop is set and the action is still
			// running. Otherwise the last color written stays.
			if( revertOnStop ) {
				foreach( var kvp in originalComponents ) {
					SetColorToComponent( kvp.Key, kvp.Value );
				}
			}

			isMovingForward     = false;
			originalComponents  = null;

			return base.Stop();
		}

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            
            results.AddRange(ValidateField( "target" ));
            results.AddRange(ValidateField( "duration" ));
            results.AddRange(ValidateField( "loopCount" ));

            if( target.type == CATargetType.None ) {
                results.Add( ValidationResult.Warning( this, "target", "No target is specified, so this will do nothing." ) );
            }
            return results;
        }

        protected abstract void ExtractColorFromComponent( GameObject obj );
        protected abstract void SetColorToComponent( T component, Color color );
	}
}
