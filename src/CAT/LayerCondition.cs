/*
 * Tests each target's layer against a layer mask and, when the requirement holds, passes the
 * matching objects on as new targets. DoCheck resolves the mask once, counts every target it
 * visits, and collects those whose layer bit is set. It then hands the matching and total counts
 * to EvaluationUtilities.Evaluate. Validate warns when no target is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Objects")]
	[CATDescription(
		"Checks to see if the target(s) has specific layers.",
		"target: The object(s) to check the enabled status of.",
		"layers: The layers to test for.",
		"evaluationRequirement: Required number of targets to have the layers."
		)]
	public class LayerCondition : CATCondition
	{
		[Tooltip("The object(s) to check the layers of.")]
		public CATarget target;
		[Tooltip("The layers to test for")]
		public Values.LayerMaskValue layers;

		[Tooltip("Required number of targets to have the layers")]
		public EvaluationRequirement evaluationRequirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			List<GameObject> matching = new List<GameObject>();

			//Find how many match
			var lay = layers.GetValue( context );
			int count = 0;
			target.WithTargets( context, ( obj ) =>
			{
				count++;
				// Layer 8 has bit 1 << 8 = 256, so a mask value of 256 matches it and a mask value
				// of 512 does not.
				if( (lay.value & (1 << obj.layer)) != 0 )
				{
					matching.Add( obj );
				}
			});

			//Determine if the target is valid yet or not.
			bool valid = false;

			valid = EvaluationUtilities.Evaluate( evaluationRequirement, matching.Count, count );

			if( valid )
			{
				newTargets.AddRange( matching );
			}

			return Deferred.Succeed(valid);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );
			messages.AddRange( ValidateField( "layers" ) );
			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happen." ) );
			}
			return messages;
		}
	}
}
