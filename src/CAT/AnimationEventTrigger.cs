/*
 * Fires this trigger when an animation event's payload, read as text, equals a configured name.
 * StartListening resolves that name once and subscribes to one of two places: the global
 * "OnAnimationEvent" channel, or an AnimationEventManager on each target. Each subscription is
 * kept so that StopListening can unsubscribe every one and clear the cached values.
 */
using System.Collections.Generic;
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/Animation")]
	[CATDescription("Trigger that fires when an Animator fires an Event with a specific payload. Use the Method names 'OnAnimationEventString', 'OnAnimationEventInt', and 'OnAnimationEventFloat' respectively with the Animation Event.", 
		"target: The object where the Animator components can be found.", 
		"eventName: The string value payload of the animation event to look for.")]
	public class AnimationEventTrigger : CATrigger
	{
		[Tooltip("The target to listen for Animation events on. This will be the GameObject with your Animation Controller component attatched.")]
		public CATarget target;

		[Tooltip("The name of the animation event to look for.")]
		public StringValue eventName;

		private CATContext cachedContext;
		private string cachedEventName;
		/// <summary>
		/// Holds the subscriptions from the current listening session: one entry for the global
		/// case, or one per target that yielded a manager.
		/// </summary>
		private List<EventSubscription> subscriptions = new List<EventSubscription>();

		public override Deferred StartListening (CATContext context, TriggerCallback callback)
		{
			if (this.IsListening) {
				return base.StartListening (context, callback);
			}			
			var dfrd = base.StartListening (context, callback);

			this.subscriptions.Clear ();

			cachedContext = context;
			// Resolved once per listening session, so a change to the value source is not seen
			// until listening starts again.
			cachedEventName = eventName.GetValue (context);

			// With a Targeted (context) target, all animation events are heard globally. Otherwise each
			// target gets an AnimationEventManager, added if missing, and only its events are
			// heard.
			if (this.target.type == CATargetType.Targeted) {
				subscriptions.Add( CATEventManager.SubscribeGlobal ("OnAnimationEvent", OnCATEvent, false) );
			} else {
				target.WithTargets (cachedContext, MapTargets);
			}
			return dfrd;
		}

		void MapTargets (GameObject mapGameObject)
		{
			AnimationEventManager component = mapGameObject.GetOrAddComponent<AnimationEventManager>();
			// Targets that end up without a manager are skipped, so they add no subscription.
			if (component == null) {
				return;
			}
			subscriptions.Add(component.Subscribe ("OnAnimationEvent", OnCATEvent, false) );
		}

		void OnCATEvent (CATEvent catEvent)
		{
			// The comparison is on ToString of the payload, so an int payload of 3 matches the
			// name "3".
			if (cachedEventName != catEvent.data.ToString ()) {
				return;
			}
			// The object that raised the event is passed as the only affected object.
			List<GameObject> items = new List<GameObject> () { catEvent.source };
			Fire (true, items);
		}

		public override void StopListening ()
		{
			if (!this.IsListening) {
				return;
			}
			base.StopListening ();
			for(var i = 0; i < subscriptions.Count; i++) {
				subscriptions[i].Unsubscribe();
			}
			// Clearing the list after unsubscribing keeps a later StartListening from
			// unsubscribing stale entries twice.
			subscriptions.Clear ();
			cachedContext = null;
			cachedEventName = null;
		}

		public override List<ValidationResult> Validate ()
		{
			var results = base.Validate ();
			results.AddRange (ValidateField ("target"));
			results.AddRange (ValidateField ("eventName"));
			return results;
		}
	}
}
