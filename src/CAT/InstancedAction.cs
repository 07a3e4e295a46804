/*
 * Clones a prefab action under this object, runs the clone, and stops itself when the clone
 * finishes. Stopping, in turn, stops and destroys the clone. Whether this action counts as
 * continuous or instant is taken from the prefab's own action.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Spawns a prefab with an Action attached to it and runs that Action.", "prefab: The prefab with the Action attached.")]
	public class InstancedAction : CATAction {
		[Tooltip("The prefab with the Action attached.")]
		public CATAction prefab;

		private CATAction instance;
		public override bool IsContinuous {
			get {
				return prefab.GetComponent<CATAction>().IsContinuous;
			}
		}

		public override bool IsInstant {
			get {
				return prefab.GetComponent<CATAction>().IsInstant;
			}
		}

		public override Deferred Run( CATContext context ) {
			if( IsRunning ) return base.Run( context );
			var d = base.Run( context );
			
			// Setting transform.parent keeps the clone's world position, so parenting does not
			// move it onto this object.
			instance = Instantiate( prefab ).GetComponent<CATAction>();
			instance.transform.parent = transform;
			// AddBoth fires on success and on failure alike, so any outcome of the clone ends this
			// action and destroys the clone.
			instance.Run( context ).AddBoth( ( result, args ) => {
				Stop();
				return null;
			} );
			
			return d;
		}

		public override bool Stop() {
			// An action that is not running returns false without touching any clone.
			if( !IsRunning ) return false;
			if( instance != null ) {
				instance.Stop();
				Destroy( instance.gameObject );
			}
			return base.Stop();
		}

		public override List<ValidationResult> Validate() {
            List<ValidationResult> results = base.Validate();
			if( prefab == null ) {
				results.Add( ValidationResult.Warning( this, "prefab", "No prefab is set to spawn, nothing will happen." ) );
			}
			return results;
		}
	}
}
