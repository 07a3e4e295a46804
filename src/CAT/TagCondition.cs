/*
 * Checks each target's tag against one resolved tag name and, when the requirement holds, passes
 * the tagged objects on as new targets. DoCheck counts every target it visits, collects the tagged
 * ones, and gives both counts to EvaluationUtilities.Evaluate. Validate checks the target and tag
 * fields and warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Objects")]
	[CATDescription(
		"Checks to see if the target(s) have a specific tag.",
		"target: The object(s) to check the enabled status of.",
		"tagValue: The tag to test for.",
		"evaluationRequirement: Required number of targets to have the tag."
		)]
	public class TagCondition : CATCondition
	{
		[Tooltip("The object(s) to check the tag of.")]
		public CATarget target;
		[Tooltip("The tag to test for")]
		public Values.StringValue tagValue;

		[Tooltip("Required number of targets to have the tag")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			List<GameObject> tagged = new List<GameObject>();

			//Find how many have tag
			var tag = tagValue.GetValue( context );
			int count = 0;
			target.WithTargets( context, ( obj ) =>
			{
				count++;
				if( obj.CompareTag(tag) )
				{
					tagged.Add( obj );
				}
			});

			//Determine if the target is valid yet or not.
			bool valid = false;

			valid = EvaluationUtilities.Evaluate( evaluationRequirement, tagged.Count, count );

			if( valid )
			{
				// Nothing is added when the check fails, so later steps see no partial matches.
				newTargets.AddRange( tagged );
			}

			return Deferred.Succeed(valid);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );
			messages.AddRange( ValidateField( "tagValue" ) );

			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) );
			}
			return messages;
		}
	}
}
