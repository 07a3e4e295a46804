/*
 * Compares a named integer parameter on each target's Animator against a comparison value and
 * turns the number of matching targets into a pass or fail. For each target from WithTargets,
 * DoCheck subtracts the comparison from the parameter and tests the sign of the difference for
 * comparisonType, or its absolute size against range for InRange. The requirement switch rejects
 * on a failed test and otherwise succeeds. Validate checks the value fields and warns about a
 * missing target or a blank literal parameter name.
 */
using System.Collections.Generic;
using EldeVia.CAT.Values;
using EldeVia.CAT.Extensions;
using UnityEngine;
using System;

namespace EldeVia.CAT
{
	[CATegory("Condition/Animation")]
	[CATDescription(
		"Finds the first Animator attached to the target(s) and compares the specified integer parameter to the specified comparison value.",
		"target: The object where the Animator components can be found.",
		"parameterName: The name of the integer parameter to look for.",
		"comparison: The value to compare against the integer parameter.",
		"comparisonType: How to compare the two values.",
		"requirement: How to determine if the condition succeeds.",
		"range: If using the Range Comparison Type, the range in which the integer parameter must be compared to the comparison value."
		)]
	public class IntegerAnimationParamCondition : CATCondition
	{
		[Tooltip("The object where the Animator components can be found.")]
		public CATarget target;
		[Tooltip("The name of the integer parameter to look for.")]
		public StringValue parameterName;
		[Tooltip("The value to compare against the integer parameter.")]
		public IntegerValue comparison;
		[Tooltip("How to compare the two values to determine if the condition succeeds.")]
		public ComparisonType comparisonType;
		[Tooltip("If using the Range Comparison Type, the range in which the integer parameter must be compared to the comparison value.")]
		public IntegerValue range;
		[Tooltip("How to determine if the condition succeeds.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int validCount = 0;
			int count = 0;

			target.WithTargets( context, ( obj ) =>
			{
				// The total includes targets with no Animator, which are logged and skipped, so
				// under All a single target lacking one makes the condition fail.
				count++;

				var anim = obj.GetComponent<Animator>();
				if( anim == null )
				{
					Debug.Log( "No Animator is attatched to the target.", obj );
					return;
				}

				// The parameter name is resolved through the context for each target.
				var parameterValue = anim.GetInteger( parameterName.GetValue( context ) );
				var comparisonValue = comparison.GetValue( context );
				// A parameter of 4 against a comparison of 6 gives -2, which matches LessThan,
				// LessThanOrEqualTo and NotEqual and fails the others.
				var value = parameterValue - comparisonValue;

				switch( comparisonType )
				{
					case ComparisonType.Equal:
						if( value == 0 )
							validCount++;
						break;

					case ComparisonType.GreaterThan:
						if( value > 0 )
							validCount++;
						break;

					case ComparisonType.GreaterThanOrEqualTo:
						if( value >= 0 )
							validCount++;
						break;

					case ComparisonType.InRange:
						// Inclusive: parameter 7, comparison 5 and range 2 give |2| <= 2 and
						// match, while parameter 8 gives 3 and does not.
						if( Math.Abs(value) <= range.GetValue( context ) )
							validCount++;
						break;

					case ComparisonType.LessThan:
						if( value < 0 )
							validCount++;
						break;

					case ComparisonType.LessThanOrEqualTo:
						if( value <= 0 )
							validCount++;
						break;

					case ComparisonType.NotEqual:
						if( value != 0 )
							validCount++;
						break;
				}
			} );

			// The tests are written as rejections, so a requirement value that none of these cases
			// handles ends in success.
			switch( requirement )
			{
				case EvaluationRequirement.All:
					if( validCount != count )
						return Deferred.Succeed(false);
					break;

				case EvaluationRequirement.Any:
					if( validCount < 1 )
						return Deferred.Succeed(false);
					break;
				
				case EvaluationRequirement.None:
					if( validCount != 0 )
						return Deferred.Succeed(false);
					break;

				case EvaluationRequirement.One:
					if( validCount != 1 )
						return Deferred.Succeed(false);
					break;
			}

			// Also reached for None when no target matched, including when there were no targets
			// at all.
			return Deferred.Succeed(true);
		}

		public override List<ValidationResult> Validate()
		{
			var messages = base.Validate();
			messages.AddRange( ValidateField( "target" ) );
			messages.AddRange( ValidateField( "parameterName" ) );
			messages.AddRange( ValidateField( "comparison" ) );
			messages.AddRange( ValidateField( "range" ) );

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
