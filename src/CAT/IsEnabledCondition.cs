/*
 * Counts which targets are active and, when the requirement is met, passes those active objects on
 * as new targets. DoCheck collects the active objects through WithTargets, then tests their number
 * against the requirement, fetching the target list again for All to get the total. Validate warns
 * when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Objects")]
	[CATDescription(
		"Checks to see if the target(s) are enabled or not.",
		"target: The object(s) to check the enabled status of.",
		"amountEnabled: Parameters for if the evaluation passes or fails."
		)]
	public class IsEnabledCondition : CATCondition
	{
		[Tooltip("The object(s) to check the enabled status of.")]
		public CATarget target;
		[Tooltip("Parameters for if the evaluation passes or fails.")]
		public EvaluationRequirement amountEnabled = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			List<GameObject> enabled = new List<GameObject>();

			//Find how many are enabled
			target.WithTargets( context, ( obj ) =>
			{
				// activeSelf reads the object's own flag, so a child switched on under an inactive
				// parent still counts as enabled.
				if( obj.activeSelf )
					enabled.Add( obj );
			} );

			//Determine if the target is valid yet or not.
			bool succeed = false;
			switch( amountEnabled )
			{
				case EvaluationRequirement.All:
					succeed = ( enabled.Count == target.GetTargets( context ).Count );
					break;

				case EvaluationRequirement.Any:
					succeed = ( enabled.Count > 0 );
					break;

				case EvaluationRequirement.None:
					succeed = ( enabled.Count == 0 );
					break;

				case EvaluationRequirement.One:
					succeed = ( enabled.Count == 1 );
					break;
			}

			//Return the successful targets
			if( succeed )
			{
				// Under None, success means the list is empty, so nothing is added.
				newTargets.AddRange( enabled );
			}

			return Deferred.Succeed(succeed);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );

			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) );
			}
			return messages;
		}
	}
}
