/*
 * Base behaviour shared by every CAT component. Validation flags components on direct children
 * that the class's CATAllowSubObjects attribute does not permit; classes without the attribute
 * skip that check. Named fields can be validated by reflection, and components can be collected
 * from direct children. The action and condition helpers start every item at once and merge the
 * returned Deferreds with Deferred.GatherResults; the evaluating CheckConditions then counts true
 * results and hands the count to EvaluationUtilities.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	using Values;
	
	[HelpURL( "http://www.manual.example/catmanual/glossary.html" ), CATHelp("http://www.manual.example/catmanual/glossary.html"), CATegory("Uncategorized"), CATDescription("A CATComponent is the base class for all Conditions, Actions, Triggers, States and State Machines.")]
	public abstract class CATComponent : MonoBehaviour, IValidatable
	{
	    public virtual List<ValidationResult> Validate()
	    {
			List<ValidationResult> results = new List<ValidationResult>();
	        
			// Unity's overloaded equality makes a destroyed component compare equal to null, so a
			// destroyed one yields an empty list.
			if ( this == null )
			    return results;
			
	        // The lookup also finds the attribute on base classes, so subclasses of CATAction and
	        // CATCondition inherit it from them; with no types given the array is empty and every
	        // component on a direct child is reported.
	        CATAllowSubObjects catAllowSubObjects = (CATAllowSubObjects)System.Attribute.GetCustomAttribute( this.GetType(), typeof( CATAllowSubObjects ) );
			if ( catAllowSubObjects != null )
			{
			    // GetComponentsInChildren also returns this object's own components and deeper
			    // descendants, which the two checks below skip so only direct children are judged;
			    // one warning is added per disallowed component, so a child with two such
			    // components yields two.
			    CATComponent[] components = GetComponentsInChildren<CATComponent>();
			    for ( int i = 0; i < components.Length; i++ )
			    {
			        if ( components[i].gameObject == gameObject )
			            continue;
			        
			        if ( components[i].transform.parent != transform )
			            continue;
			            
			        bool allowed = false;
			        for ( int j = 0; j < catAllowSubObjects.types.Length; j++ )
			        {
			            if ( components[i].GetType().IsSubclassOf( catAllowSubObjects.types[j] ) || components[i].GetType() == catAllowSubObjects.types[j] )
			                allowed = true;
			        }
			        
			        if ( !allowed )
			        {
			            results.Add( ValidationResult.Warning( this, components[i].name, "Child " + components[i].name + " is not allowed and will be ignored." ) );
			        }
			    }
			}
			
	        return results;
	    }

	    protected List<ValidationResult> ValidateField( string fieldName, IValidatable value )
	    {
	        List<ValidationResult> validations = value.Validate();
	        for ( int i = 0; i < validations.Count; i++ )
	        {
	            // Results from the nested value are relabelled so they point at this component and
	            // the field name.
	            validations[i].component = this;
	            validations[i].name = fieldName;
	        }
	        
	        return validations;
	    }
	    
	    protected List<ValidationResult> ValidateField( string fieldName )
	    {
	        // Type.GetField with no binding flags finds only public fields; a missing field or a
	        // null value gives no results, while a value that is not IValidatable throws.
	        System.Reflection.FieldInfo field = this.GetType().GetField( fieldName );
	        if ( field == null )
	            return new List<ValidationResult>();
	        
	        object value = field.GetValue( this );
	        if ( value == null )
	            return new List<ValidationResult>();
	            
			IValidatable validatable = value as IValidatable;
			if ( validatable != null )
	       		return ValidateField( fieldName, validatable );
			
	        throw new System.ArgumentException( "Field '" + fieldName + "' is not IValidatable for '" + this.name + "'" );
	    }

		public List<T> FilterChildren<T>( System.Func<T, bool> filter = null, bool includeDisabled = false )
		{
			List<T> results = new List<T>();
			for ( int i = 0; i < transform.childCount; i++ )
			{
				Transform child = transform.GetChild( i );
				// activeSelf ignores the parents' state, and only the first T on each child is
				// taken.
				if ( !child.gameObject.activeSelf && !includeDisabled )
					continue;

				T comp = child.GetComponent<T>();
				if ( comp == null )
					continue;

				if ( filter != null && !filter( comp ) )
					continue;

				results.Add( comp );
			}

			return results;
		}

		/// <summary>
		/// The form some callers use, FilterChildren&lt;T&gt;(callStack: false): the enabled direct children.
		/// </summary>
		public List<T> FilterChildren<T>( bool callStack )
		{
			// The flag is not used; this is the same as FilterChildren<T>(null, false).
			return FilterChildren<T>( null, false );
		}

        protected Deferred RunActions( List<CATAction> actions, CATContext context )
        {
            List<Deferred> deferreds = new List<Deferred>();
            for ( int i = 0; i < actions.Count; i++ )
            {
                deferreds.Add( actions[i].Run( context ) );
            }

            return Deferred.GatherResults( deferreds );
        }

        protected void StopTheseActions( List<CATAction> actions )
		{
            for ( int i = 0; i < actions.Count; i++ )
			{
				actions[i].Stop();
			}
		}

        protected Deferred CheckConditions( List<CATCondition> conditions, CATContext context, List<GameObject> newTargets)
        {
            List<Deferred> deferreds = new List<Deferred>();

            for ( int i = 0; i < conditions.Count; i++ )
            {
                deferreds.Add( conditions[i].Check( context, newTargets ) );
            }

            return Deferred.GatherResults( deferreds );
        }

        protected Deferred CheckConditions( List<CATCondition> conditions, CATContext context, List<GameObject> newTargets, EvaluationRequirement evaluationRequirement)
        {
            // No conditions counts as passing whatever the requirement, so even One succeeds on an
            // empty list.
            if ( conditions.Count == 0 )
                return Deferred.Succeed( true );

            return CheckConditions( conditions, context, newTargets ).AddCallback( ( object res, object[] p ) =>
            {
                // Expects the gathered result to be a list of bools, one per condition; for
                // example 3 conditions with 2 true give count 2, which passes Any, fails All and
                // fails One.
                List<object> list = res as List<object>;

                int count = 0;
                for ( int i = 0; i < list.Count; i++ )
                {
                    if ( (bool)list[i] )
                        ++count;
                }

                return EvaluationUtilities.Evaluate( evaluationRequirement, count, list.Count );
            });
        }
	}
}
