/*
 * Fires a named event through CATEventManager, either globally or on each object picked by a
 * target. With no target it raises a global event with the context owner as the source. Otherwise
 * it fires on the CATEventManager of every targeted object. Both paths pass null for the event
 * arguments.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Fires an event defined in the Event Manager.", "target: The EventManager you want to fire the event from. If none, it will fire the event globally.", "eventName: The name of the event you wish to fire.")]
    public class FireEventAction : CATInstantAction
    {
        [Tooltip("The EventManager you want to fire the event from. If none, it will fire the event globally.")]
        public CATarget target;
        [Tooltip("The name of the event you wish to fire.")]
        public Values.StringValue eventName;

        protected override void DoAction( CATContext context ) {
            if( target.type == CATargetType.None ) {
                CATEventManager.FireGlobalEvent( context.owner, eventName.GetValue( context ), null, context );
            } else {
                // The event name is evaluated again for each target. Targets without a
                // CATEventManager component are skipped silently rather than reported as errors.
                target.WithTargets( context, (obj) => {
                    var em = obj.GetComponent<CATEventManager>();
                    if( em == null ) return;
                    em.FireEvent( eventName.GetValue( context ), null, context );
                } );
            }
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange( ValidateField( "target" ) );
            results.AddRange( ValidateField( "eventName" ) );
            
            // An empty inline name only gives a warning. A referenced name is resolved at runtime
            // and cannot be checked here.
            if( !eventName.IsReference && string.IsNullOrEmpty( eventName.value ) ) {
                results.Add( ValidationResult.Warning( this, "eventName", "The event name is empty, so nothing will happen." ) );
            }
            return results;
        }
    }
}
