/*
 * Instant action that starts a timer value and can reset it to a starting time.
 */
using UnityEngine;

namespace EldeVia.CAT
{
	using Values;
	
	[CATegory("Action/Values"), CATDescription("Starts a Timer Value.", "timer: The timer to start.", "reset: Should the timer be reset to the startingTime?", "startingTime: The time the timer starts at.")]
	public class StartTimerAction : CATInstantAction
	{
	    [TooltipAttribute("The timer to start.")]
		public ValueReference timer;
        [TooltipAttribute("Should the timer be reset to the startingTime?")]
		public BoolValue reset;
        [TooltipAttribute("The time the timer starts at in seconds.")]
		public FloatValue startingTime;

        protected override void DoAction( CATContext context )
        {
			TimerValue timerValue = timer.GetValue( context ) as TimerValue;
			// Anything that is not a TimerValue, including a missing value, is ignored without a
			// warning.
			if ( timerValue == null )
				return;
			
			// Timing starts before the optional reset, so a reset sets the new run to
			// startingTime.
			timerValue.StartTiming( context );
			
			if ( reset.GetValue( context ) )
				timerValue.SetValue( context, startingTime.GetValue( context ) );
        }
        
        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            System.Collections.Generic.List<ValidationResult> result = base.Validate();
            result.AddRange( ValidateField( "timer" ) );
            result.AddRange( ValidateField( "reset" ) );
            result.AddRange( ValidateField( "startingTime" ) );
            
            // Only a literal startingTime is checked here; when it is a reference, zero or
            // negative values are not caught. For example a literal 0 triggers the warning and 0.5
            // does not.
            if ( !startingTime.IsReference && startingTime.value <= 0 )
            {
                result.Add( ValidationResult.Warning( this, "startingTime", "Time values should be greater than 0." ) );
            }
            
            return result;
        }
	}
}
