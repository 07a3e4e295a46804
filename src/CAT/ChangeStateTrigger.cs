/*
 * Fires on when a watched state machine enters the configured state, and off when it leaves that
 * state. StartListening caches the state name and can replay each machine's current state through
 * OnStateChange. It then subscribes OnStateChange to every target's "changedState" event, keeping
 * the handles keyed by machine so StopListening can unsubscribe them.
 */
using System.Collections.Generic;
using UnityEngine;
using Values = EldeVia.CAT.Values;

namespace EldeVia.CAT
{
	[CATegory("Trigger/State Machine"), CATDescription("Triggers when the targeted State Machine's state changes to stateName.", "target: The State Machine to check the state of.", "stateName: The name of the State to check for.")]
	public class ChangeStateTrigger : CATrigger
	{
		[Tooltip("The State Machine to check the State of.")]
		public CATarget target;
		[Tooltip("The name of the State to check for.")]
		public Values.StringValue stateName;

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if(IsListening) return base.StartListening(context, callback);

			var b = base.StartListening(context, callback);

			subscriptions = new Dictionary<StateMachine, EventSubscription>();
			// Cached once per listening session, so OnStateChange compares against the name as it
			// resolved at start, and a later change to a referenced value is not seen until
			// listening restarts.
			cachedStateName = stateName.GetValue(context);

			if(checkOnStart)
			{
				target.WithTargets(context, obj =>
				{
					var sm = obj.GetComponent<StateMachine>();
					if(sm == null) return;

					// Replays the current state as if it had just changed, so a machine already in
					// the wanted state fires on without waiting for a transition.
					OnStateChange(new CATEvent(obj, "changedState", sm.CurrentState));
					// With negate set, a machine sitting in any other non-null state also fires
					// off at once, with that machine as the target.
					if(negate && sm.CurrentState != null && sm.CurrentStateName != stateName.GetValue(context))
					{
						var targets = new List<GameObject>();
						targets.Add(obj);
						Fire(false, targets);
					}
				});
			}

			target.WithTargets(context, obj =>
			{
				var sm = obj.GetComponent<StateMachine>();
				if(sm == null) return;

				subscriptions[sm] = sm.Subscribe("changedState", OnStateChange);
			});

			return b;
		}

		Dictionary<StateMachine, EventSubscription> subscriptions;
		string cachedStateName;

		void OnStateChange(CATEvent evt)
		{
			var state = evt.data as State;
			// A null or non-State payload means the machine has no current state, which counts as
			// leaving: it fires off with no targets, but only if currently on.
			if(state == null)
			{
				if(triggered)
					Fire(false, new List<GameObject>());
				return;
			}

			if(state.name == cachedStateName)
			{
				if(!triggered)
				{
					var targets = new List<GameObject>();
					// The reported target is the state's parent object, and only when that parent
					// carries a StateMachine; otherwise Fire gets an empty list.
					if(state.transform.parent != null && state.transform.parent.GetComponent<StateMachine>() != null)
						targets.Add(state.transform.parent.gameObject);
					Fire(true, targets);
				}
			}
			else
			{
				if(triggered)
				{
					var targets = new List<GameObject>();
					if(state.transform.parent != null && state.transform.parent.GetComponent<StateMachine>() != null)
						targets.Add(state.transform.parent.gameObject);
					Fire(false, targets);
				}
			}
		}

		public override void StopListening()
		{
			if(!IsListening) return;
			
			foreach(var kp in subscriptions)
				kp.Key.Unsubscribe("changedState", kp.Value);

			base.StopListening();
		}

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			results.AddRange(ValidateField("target"));
			results.AddRange(ValidateField("stateName"));

			if(!stateName.IsReference && string.IsNullOrEmpty(stateName.value))
				results.Add(ValidationResult.Warning(this, "stateName", "State Name is blank."));

			return results;
		}
	}
}
