/*
 * Reports whether a chosen mouse button, or any of the left, right and middle buttons when set to
 * Any, is currently held or released, matched against the resolved press type. The checks use held
 * state, so Down passes every check while a button is pressed and Up passes every check while none
 * is. Other press types fail.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Input")]
	[CATDescription(
		"Checks to see if the specified Mouse Button is being pressed in a specified direction.",
		"mouseButton: The Mouse Button to check.",
		"direction: The direction the button is being pressed in to check."
		)]
	public class MouseButtonCondition : CATCondition
    {
		[Tooltip("The Mouse Button to check.")]
		public MouseButtonValue mouseButton;
		[Tooltip("The direction the button is being pressed in to check.")]
		public PressTypeValue direction;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int b = (int)mouseButton.GetValue( context );

			//Either the requested button or any button (if MouseButton is set to any)
			if( Input.GetMouseButton(b) || (mouseButton.GetValue(context) == MouseButton.Any 
				&& ( Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) )) )
			{
				if( direction.GetValue( context ) == PressType.Down )
					return Deferred.Succeed(true);
			}
			else
			{
				if( direction.GetValue( context ) == PressType.Up )
					return Deferred.Succeed(true);
			}
			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "mouseButton" ) );
			messages.AddRange( ValidateField( "direction" ) );
			return messages;
		}
	}
}
