/*
 * Tests a named bool parameter on the Animator of each target and turns the number of true values
 * into a pass or fail through the requirement. DoCheck reads the parameter name once, visits each
 * target through WithTargets, and counts every target it visits, whether or not that target could
 * be read. Validate warns in the editor when no target is set or a literal parameter name is
 * blank.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Animation")]
	[CATDescription(
		"Finds the first Animator attached to the target(s) and compares the specified bool parameter to the specified comparison value.",
		"target: The object(s) where the Animator components can be found.",
		"parameterName: The name of the bool animation parameter to look for.",
		"passRequirement: The number of bools that must be true for this condition to succeed."
		)]
	public class BoolAnimationParamCondition : CATCondition
	{
		[Tooltip("The object(s) where the Animator components can be found.")]
		public CATarget target;
		[Tooltip("The name of the bool animation parameter to look for.")]
		public StringValue parameterName;
		[Tooltip("The number of bools that must be true for this condition to succeed.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			var boolParamName = parameterName.GetValue( context );
			int trueCount = 0;
			int count = 0;
			target.WithTargets( context, ( obj ) =>
			{
				var anim = obj.GetComponent<Animator>();

				// Counting before the checks means a target with no Animator, or without the
				// parameter, still adds to the total but never to trueCount. With three targets,
				// one lacking an Animator and two true, All compares 2 to 3 and fails.
				count++;
				if( anim == null )
				{
					Debug.LogWarning( "No Animator was found on the object.", this );
					return;
				}

				// HasParameter comes from the EldeVia.CAT.Extensions import. A target that fails
				// this check is skipped after the warning.
				if( !anim.HasParameter( parameterName.GetValue(context) ) )
				{
					Debug.LogWarning( "The Animator has no parameter that matches parameter name.", obj );
					return;
				}

				if( anim.GetBool( boolParamName ) )
				{
					trueCount++;
				}
			});

			switch( requirement )
			{
				case EvaluationRequirement.All:
					if( trueCount == count )
						return Deferred.Succeed(true);
					break;

				case EvaluationRequirement.Any:
					if( trueCount > 0 )
						return Deferred.Succeed( true );
					break;

				case EvaluationRequirement.None:
					if( trueCount == 0 )
						return Deferred.Succeed( true );
					break;

				case EvaluationRequirement.One:
					if( trueCount == 1 )
						return Deferred.Succeed( true );
					break;
			}

			// Also returned when no case matches.
			return Deferred.Succeed(false);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );
			messages.AddRange( ValidateField( "parameterName" ) );

			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happpen." ) );
			}
			if( !parameterName.IsReference && string.IsNullOrEmpty( parameterName.value ) )
			{
				messages.Add( ValidationResult.Warning( this, "parameterName", "Parameter name is blank, this is probably not what you want." ) );
			}

			return messages;
		}
	}
}
