/*
 * Compares a named float parameter on each target's Animator against a comparison value and turns
 * the number of matching targets into a pass or fail. DoCheck visits each target through
 * WithTargets, subtracts the comparison from the parameter, and classifies the sign of the
 * difference by comparisonType, or its size against range for InRange. The requirement switch then
 * returns false on any failed test and true otherwise. Validate checks the four value fields and
 * warns when no target is set or a literal parameter name is blank.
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
		"Finds the first Animator attached to the target(s) and compares the specified float parameter to the specified comparison value.",
		"target: The object where the Animator components can be found.",
		"parameterName: The name of the float parameter to look for.",
		"comparison: The value to compare against the float parameter.",
		"comparisonType: How to compare the two values.",
		"requirement: How to determine if the condition succeeds.",
		"range: If using the Range Comparison Type, the range in which the float parameter must be compared to the comparison value."
		)]
	public class FloatAnimationParamCondition : CATCondition
	{
		[Tooltip("The object where the Animator components can be found.")]
		public CATarget target;
		[Tooltip("The name of the float parameter to look for.")]
		public StringValue parameterName;
		[Tooltip("The value to compare against the float parameter.")]
		public FloatValue comparison;
		[Tooltip("How to compare the two values to determine if the condition succeeds.")]
		public ComparisonType comparisonType;
		[Tooltip("If using the Range Comparison Type, the range in which the float parameter must be compared to the comparison value.")]
		public FloatValue range;
		[Tooltip("How to determine if the condition succeeds.")]
		public EvaluationRequirement requirement = EvaluationRequirement.Any;

		protected override Deferred DoCheck( CATContext context, List<GameObject> newTargets )
		{
			int validCount = 0;
			int count = 0;

			target.WithTargets( context, ( obj ) =>
			{
				// Counted before the Animator check, so a target without one can make All fail but
				// never adds to validCount.
				count++;

				var anim = obj.GetComponent<Animator>();
				if( anim == null )
				{
					Debug.Log( "No Animator is attatched to the target.", obj );
					return;
				}

				var parameterValue = anim.GetFloat( parameterName.GetValue( context ) );
				var comparisonValue = comparison.GetValue( context );
				// The sign of parameter minus comparison carries the relation. For a parameter of
				// 3 and a comparison of 2, value is 1, which passes GreaterThan,
				// GreaterThanOrEqualTo and NotEqual.
				var value = parameterValue - comparisonValue;

				switch( comparisonType )
				{
					case ComparisonType.Equal:
						// This is exact float equality: the difference has to be exactly zero.
						if( value == 0.0f )
							validCount++;
						break;

					case ComparisonType.GreaterThan:
						if( value > 0.0f )
							validCount++;
						break;

					case ComparisonType.GreaterThanOrEqualTo:
						if( value >= 0.0f )
							validCount++;
						break;

					case ComparisonType.InRange:
						// Inclusive on both sides: a parameter of 2.5 against a comparison of 2
						// with range 0.5 gives 0.5 <= 0.5 and matches, and so does 1.5.
						if( Math.Abs( value ) <= range.GetValue( context ) )
							validCount++;
						break;

					case ComparisonType.LessThan:
						if( value < 0.0f )
							validCount++;
						break;

					case ComparisonType.LessThanOrEqualTo:
						if( value <= 0.0f )
							validCount++;
						break;

					case ComparisonType.NotEqual:
						if( value != 0.0f )
							validCount++;
						break;
				}
			} );

			// Each case exits with false when its test fails. A requirement outside the four cases
			// falls through to success.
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
