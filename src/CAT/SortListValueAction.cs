/*
 * Instant action that sorts a list value and stores the sorted result into another value
 * reference.
 */
using UnityEngine;

namespace EldeVia.CAT
{
	using Values;
	
	[CATegory("Action/Values"), CATDescription("Sorts the list pointed to by sourceList and saves the result in targetList.", "sourceList: The list to be sorted (can be any type)", "direction: The direction to sort the list in.", "sortField: Optional field name to sort the list by.", "targetList: The list to be cleared (can be any type)")]
	public class SortListValueAction : CATInstantAction
	{
	    [TooltipAttribute("The list to be sorted (can be any type)")]
		public ValueReference sourceList;
        [TooltipAttribute("The direction to sort the list in.")]
	    public SortDirection direction;
        [TooltipAttribute("The list to save the result in (must be same type as sourceList and can be sourceList)")]
        public ValueReference targetList;
		[TooltipAttribute("Optional field name to sort the list by.")]
		public StringValue sortField;
		
        protected override void DoAction( CATContext context )
        {
            ICATValue list = sourceList.GetValue( context );

			// Only values implementing ICATListValue can be sorted; anything else, including a
			// null value, logs a warning and leaves targetList unchanged.
			ICATListValue listValue = list as ICATListValue;
			if ( listValue != null )
				targetList.SetValue<object>( context, listValue.GenericSort( context, direction, sortField.GetValue( context ) ) );
			else
				Debug.LogWarning( "Attempting to sort " + list + " which is not a list.", this.gameObject );
        }
        
        public override System.Collections.Generic.List<ValidationResult> Validate()
        {
            System.Collections.Generic.List<ValidationResult> result = base.Validate();
			// All three fields must be IValidatable or ValidateField throws.
			result.AddRange( ValidateField( "sourceList" ) );
            result.AddRange( ValidateField( "targetList" ) );
            result.AddRange( ValidateField( "sortField" ) );
            return result;
        }
	}
}
