/*
 * Instant action that stops timing on a timer value; a value that is not a TimerValue is silently
 * ignored.
 */
using UnityEngine;

namespace EldeVia.CAT
{
	using Values;
	
	[CATegory("Action/Values"), CATDescription("Stops a Timer Value.", "timer: The timer to stop.")]
	public class StopTimerAction : CATInstantAction
	{
	    [TooltipAttribute("The timer to stop.")]
		public ValueReference timer;
		
	    protected override void DoAction( CATContext context )
	    {
			TimerValue timerValue = timer.GetValue( context ) as TimerValue;
			if ( timerValue == null )
				return;
			
			timerValue.StopTiming( context );
	    }
	    
	    public override System.Collections.Generic.List<ValidationResult> Validate()
	    {
	        System.Collections.Generic.List<ValidationResult> result = base.Validate();
	        // Findings for the timer field are reported under this component with the name timer.
	        result.AddRange( ValidateField( "timer" ) );
	        return result;
	    }
	}
}
