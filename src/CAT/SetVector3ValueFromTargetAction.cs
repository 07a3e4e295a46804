/*
 * Action that writes the first position of its target into a Vector3 value, optionally restoring
 * the earlier value when stopped. Without revertOnStop it stops as soon as Run finishes; with it,
 * it stays running and Stop writes the saved value back.
 */
using UnityEngine;

namespace EldeVia.CAT
{
	using Values;
	
	[CATegory("Action/Values"), CATDescription("Sets a Vector3 Value to a target.", "value: The Vector3 to set.", "target: The object to set the value on.", "revertOnStop: When the action stops, do you want to set the previous Vector3 value back onto the target?")]
	public class SetVector3ValueFromTargetAction : CATAction
	{
	    [TooltipAttribute("The GameObject to set.")]
		public Vector3Value value;
        [TooltipAttribute("The object to set the value on.")]
	    public CATargetPosition target;
        [TooltipAttribute("When the action stops, do you want to set the previous GameObjct value back onto the target?")]
        public bool revertOnStop;

        private Vector3 originalValue;
        private CATContext originalContext;

        /// <summary>
        /// Continuous and instant are opposites here, both set by revertOnStop.
        /// </summary>
        public override bool IsContinuous { get { return revertOnStop;} }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run( CATContext context )
        {
            if ( IsRunning )
                return base.Run( context );

            Deferred deferred = base.Run( context );

            // The old value must be read before the write so Stop can restore it.
            originalValue = value.GetValue( context );

            value.SetValue( context, target.FirstPosition( context ) );

            // The context is kept only in revert mode, because Stop needs it to write the saved
            // value back to the same place.
            if ( !revertOnStop )
                Stop();
            else
                originalContext = context;

            return deferred;
        }

        public override bool Stop()
        {
            // Returns without calling the base Stop, which would also return false here.
            if ( !IsRunning )
                return false;

            if ( revertOnStop )
            {
                value.SetValue( originalContext, originalValue );
                originalContext = null;
            }

            return base.Stop();
        }
        
        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            System.Collections.Generic.List<ValidationResult> result = base.Validate();
            result.AddRange( ValidateField( "target" ) );
            result.AddRange( ValidateField( "value" ) );

            if ( target.type == CATargetType.None )
            {
                result.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) );
            }

            return result;
        }
	}
}
