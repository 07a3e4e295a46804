/*
 * Decides whether animators under the targets are playing a clip with a given name, then turns the
 * match count into a pass or fail through the requirement. DoCheck gathers every Animator on each
 * target and its children, counts matching clips on layer 0, and compares that count with the
 * total number of animators. Validate adds editor warnings when no target is set or a literal name
 * is blank.
 */
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
	[CATegory("Condition/Animation")]
	[CATDescription(
		"Finds the first Animator attached to the target(s) and compares the animation state(s) to the specified comparison value.",
		"target: The object(s) where the Animator components can be found.",
		"requirement: How many of the animators must be in the specified state for the condition to succeed.",
		"stateName: The name of the animation state to look for."
		)]
	public class AnimationStateCondition : CATCondition
	{
		[Tooltip("The object(s) where the Animator components can be found.")]
		public CATarget target;
		[Tooltip("The name of the animation state to look for.")]
		public StringValue stateName;
		[Tooltip("How many of the animators must be in the specified state for the condition to succeed.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int targetCount = 0;
			int evalCount = 0;
			foreach( var tgt in target.GetTargets( context ) )
			{
                // The true argument includes inactive children, so disabled animators still add to
                // the total.
                var anims = tgt.GetComponentsInChildren<Animator>(true);

				if( anims == null || anims.Length == 0 )
					continue;

				targetCount += anims.Length;

				foreach( var anim in anims )
				{
					// Only layer 0 is read, and the names compared are those of the clips playing
					// there. Each matching clip adds one.
					AnimatorClipInfo[] clips = anim.GetCurrentAnimatorClipInfo( 0 );
					for( int i = 0; i < clips.Length; i++ )
					{
						if( clips[ i ].clip.name == stateName.GetValue( context ) )
							evalCount++;
					}
				}
			}

			// With no animators found, both counts stay 0, so All and None succeed and Any and One
			// fail.
			switch( requirement )
			{
				case EvaluationRequirement.All:
					if( evalCount == targetCount ) return Deferred.Succeed( true );
					break;

				case EvaluationRequirement.Any:
					if( evalCount > 0 ) return Deferred.Succeed( true );
					break;

				case EvaluationRequirement.None:
					if( evalCount == 0 ) return Deferred.Succeed( true );
					break;

				case EvaluationRequirement.One:
					if( evalCount == 1 ) return Deferred.Succeed( true );
					break;
			}

			// Reached when the requirement's test fails or the requirement is not one of the four
			// listed.
			return Deferred.Succeed( false );
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );
			messages.AddRange( ValidateField( "stateName" ) );

			if( target.type == CATargetType.None )
			{
				messages.Add( ValidationResult.Warning( this, "target", "No target is specified, nothing will happpen." ) );
			}
			if( !stateName.IsReference && string.IsNullOrEmpty( stateName.value ) )
			{
				messages.Add( ValidationResult.Warning( this, "stateName", "State name is blank, the condition will not work." ) );
			}
			return messages;
		}
	}
}
