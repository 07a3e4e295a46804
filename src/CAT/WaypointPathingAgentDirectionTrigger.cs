using UnityEngine;
using System.Collections.Generic;
using EldeVia.AI;

namespace EldeVia.CAT {
	/// <summary>
	/// Fires when a change of direction from a WaypointPathingAgent matches the specified criteria.
	/// </summary>
	[CATDescription("Fires when a change of direction from a WaypointPathingAgent matches the specified criteria.", new string[]{
		"targetAgent: A GameObject with a Waypoint Path Agent attached.",
		"triggeringDirections: This trigger will fire when the agent changes to any of these directions."
	})]
	[CATegory("Trigger/AI")]
	public class WaypointPathingAgentDirectionTrigger : CATrigger {
		/// <summary>
		/// A GameObject with a Waypoint Path Agent attached.
		/// </summary>
		public CATarget targetAgent;
		/// <summary>
		/// This trigger will fire when the agent changes to any of these directions.
		/// </summary>
		public List<AgentDirection2D> triggeringDirections = new List<AgentDirection2D>(){AgentDirection2D.N, AgentDirection2D.E, AgentDirection2D.S, AgentDirection2D.W};
		
		// Held so StopListening can detach from the agent; stays null when no manager was found,
		// so StopListening then only calls the base.
		EventSubscription subscription;
		/// <summary>
		/// Begins listening for events.
		/// </summary>
		public override Deferred StartListening( CATContext context, TriggerCallback callback ) {
			// A second start only re-registers with the base and never subscribes twice to the
			// same agent.
			if( IsListening ) {
				return base.StartListening(context, callback);
			}
			Deferred def = base.StartListening(context, callback);
			// Only the first target is used, and it must carry a WaypointPathingManager rather
			// than any agent component.
			var agentObject = targetAgent.First(context);
			var agent = agentObject == null ? null : agentObject.GetComponent<WaypointPathingManager>();
			if( agent == null ) {
				Debug.LogWarning("Trigger could not discover a Pathing Agent on which to listen to direction changes.");
				return def;
			}
			// The event data is cast to AgentDirection2D, so this event must carry a direction as
			// its payload.
			subscription = agent.Subscribe("NavDirectionChanged2D", EvaluateDirectionEvent);
			return def;
		}
		private void EvaluateDirectionEvent(CATEvent evt) {
			var dir = (AgentDirection2D)evt.data;
			// The trigger works as a latch: it fires true on entering a listed direction and false
			// on leaving, never repeating the same state. An empty list means it never fires.
			for( int i = 0; i < triggeringDirections.Count; i++ ) {
				if( dir == triggeringDirections[i] ) {
					if( !triggered ) {
						Fire(true, new List<GameObject>(){evt.source});
					}
					return;
				}
			}
			if( triggered ) {
				Fire(false, new List<GameObject>(){evt.source});
			}
		}
		
		/// <summary>
		/// Stops listening for events.
		/// </summary>
		public override void StopListening() {
			if( subscription != null ) {
				subscription.Unsubscribe();
			}
			base.StopListening();
		}

		/// <summary>
		/// Returns a list of validation issues with this specific component, including warnings when important
		/// fields are null or not yet set.
		/// </summary>
		/// <returns>The validate.</returns>
		public override List<ValidationResult> Validate() {
			List<ValidationResult> issues = base.Validate();
			if( triggeringDirections.Count < 1 ) {
				issues.Add( ValidationResult.Warning(this, "triggeringDirections", "Must specify some directions, or this trigger will never fire.") );
			}
			return issues;
		}
	}
}
