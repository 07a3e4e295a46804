/*
 * Base for conditions: subclasses compute a bool result through DoCheck, and Check wraps it so the
 * result can be negated per context.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	using Values;

	[CATAllowSubObjects, CATegory("Condition")]
	public abstract class CATCondition : CATComponent
	{
		[Tooltip("If true, the value will be negated before checking.")]
		public BoolValue negate;

		protected abstract Deferred DoCheck( CATContext context, List<GameObject> newTargets );

		public Deferred Check( CATContext context, List<GameObject> newTargets )
        {
			// The result must be a bool; negate is read when the result arrives, with the same
			// context, so true with negate set gives false.
			return DoCheck( context, newTargets ).AddCallback((object result, object[] args) => {
                bool res = (bool)result;

				if (negate.GetValue( context ))
                    res = !res;

				return res;
			});
		}

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> result = base.Validate();
            
            if ( transform.parent == null )
				result.Add( ValidationResult.Warning( this, "", "Please move this Condition to be a child of a Game Object that will run it (such as a State Machine, State, or Quest)" ) );

            return result;
        }
	}
}
