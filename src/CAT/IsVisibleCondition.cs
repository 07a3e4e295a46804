/*
 * Checks whether targets are visible to a camera through their Renderer and, on success, hands the
 * visible objects on as new targets. DoCheck gathers the visible ones through WithTargets and
 * tests their count against amountVisible. For All it compares against a second fetch of the
 * target list. Validate warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Objects")]
	[CATDescription(
		"Checks to see whether the target(s) are visible to any Cameras.",
		"target: The object(s) to check the visibility of.",
		"evaluationRequirement: Parameters for if the evaluation passes or fails."
		)]
	public class IsVisibleCondition : CATCondition
	{
		[Tooltip("The object(s) to check the visibility of.")]
		public CATarget target;
		[Tooltip("Parameters for if the evaluation passes or fails.")]
		public EvaluationRequirement amountVisible = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			bool valid = false;
			List<GameObject> visible = new List<GameObject>();

			target.WithTargets( context, ( obj ) =>
			{
				var renderer = obj.GetComponent<Renderer>();
				// A target without a Renderer is treated as not visible. isVisible also counts the
				// editor's scene view camera.
				if( renderer != null && renderer.isVisible )
				{
					visible.Add( obj );
				}
			} );

			switch( amountVisible )
			{
				case EvaluationRequirement.All:
					valid = ( visible.Count == target.GetTargets( context ).Count );
					break;

				case EvaluationRequirement.Any:
					valid = ( visible.Count > 0 );
					break;

				case EvaluationRequirement.None:
					valid = ( visible.Count == 0 );
					break;

				case EvaluationRequirement.One:
					valid = ( visible.Count == 1 );
					break;
			}

			if( valid )
			{
				// Only reached on success. Under None the list is empty here.
				newTargets.AddRange( visible );
			}

			return Deferred.Succeed(valid);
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
