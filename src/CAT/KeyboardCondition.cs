/*
 * Reports whether a chosen key, or any key or mouse button when anyInput is set, is currently held
 * or currently released, matching the resolved press type. Down succeeds on every check while the
 * input is held, and Up succeeds on every check while it is not. Any other press type always
 * fails. Validate only checks the key and direction fields.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Input")]
	[CATDescription(
		"Checks to see if the specified key is being pressed in the specified direction.",
		"anyInput: Overrides 'key' and accepts any keyboard or mouse input instead.",
		"key: The Key to check.",
		"direction: The direction the button is being pressed in to check."
		)]
	public class KeyboardCondition : CATCondition
	{
		[Tooltip("Overrides 'key' and accepts any input instead.")]
		public bool anyInput;
		[Tooltip("The Key to check.")]
		public KeyCodeValue key;
		[Tooltip("The direction the button is being pressed in to check.")]
		public PressTypeValue direction;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			KeyCode k = key.GetValue( context );
			var d = direction.GetValue( context );

			if( anyInput )
			{
				// Input.anyKey also reports held mouse buttons. The key field is ignored on this
				// path.
				if( Input.anyKey )
				{
					if( d == PressType.Down )
						return Deferred.Succeed(true);
				}
				else
				{
					if( d == PressType.Up )
						return Deferred.Succeed(true);
				}
			}
			else
			{
				if( Input.GetKey( k ) )
				{
					if( d == PressType.Down )
						return Deferred.Succeed(true);
				}
				else
				{
					if( d == PressType.Up )
						return Deferred.Succeed(true);
				}
			}

			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();

			messages.AddRange( ValidateField( "key" ) );
			messages.AddRange( ValidateField( "direction" ) );

			return messages;
		}
	}
}
