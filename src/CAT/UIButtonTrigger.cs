/*
 * Fires when UI Buttons on the target objects are used, through a UIButtonEvents component added
 * to each button's object. In plain mode it fires on only for that component's EventName event.
 * With fireWhilePressed it fires on at pointer down and off at pointer up, making it an on/off
 * trigger. The handles are collected so StopListening can unsubscribe them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EldeVia.CAT
{
	[CATegory("Trigger/UI"), CATDescription("Triggers when a UI Button is clicked.", "target: The object where the UI Button can be found.", "fireWhilePressed: Should the trigger keep firing while the button is being pressed?")]
	public class UIButtonTrigger : CATrigger
	{
		[Tooltip("The object where the UI Button can be found.")]
		public CATarget target;
		[Tooltip("Should the trigger keep firing while the button is being pressed?")]
		public Values.BoolValue fireWhilePressed;

		public override CATriggerType TriggerType
		{
			// Evaluated with a fresh context built from this trigger's own object, because this
			// class stores no listening context; a referenced value therefore resolves relative to
			// this object.
			get { return fireWhilePressed.GetValue(new CATContext(gameObject))? CATriggerType.FiresOnAndOff: CATriggerType.FiresOnOnly; }
		}

		public override Deferred StartListening(CATContext context, TriggerCallback callback)
		{
			if(IsListening) return base.StartListening(context, callback);

			subscriptions = new List<EventSubscription>();
			target.WithTargets(context, obj =>
			{
				var b = obj.GetComponent<Button>();
				// Targets without a Button component are skipped and get no subscription.
				if(b != null)
				{
					var bh = b.gameObject.GetOrAddComponent<UIButtonEvents>();
					if(fireWhilePressed.GetValue(context))
					{
						subscriptions.Add(bh.Subscribe("OnPointerDown", evt =>
						{
							// Each handler reports the object that owns its button, captured per
							// target, so several buttons fire independently.
							Fire(true, new List<GameObject>() { obj });
						}, false));
						subscriptions.Add(bh.Subscribe("OnPointerUp", evt =>
						{
							Fire(false, new List<GameObject>() { obj });
						}, false));
					}
					else
					{
						subscriptions.Add(bh.Subscribe(bh.EventName, evt =>
						{
							Fire(true, new List<GameObject>() { obj });
						}, false));
					}
				}
				return;
			});

			return base.StartListening(context, callback);
		}

		public override void StopListening()
		{
			if(!IsListening) return;

			base.StopListening();

			for(int i = 0; i < subscriptions.Count; i++)
				subscriptions[i].Unsubscribe();

			subscriptions = null;
		}

		List<EventSubscription> subscriptions;

		public override List<ValidationResult> Validate()
		{
			var results = base.Validate();

			results.AddRange(ValidateField("target", target));
			results.AddRange(ValidateField("fireWhilePressed", fireWhilePressed));

			if(target.type == CATargetType.None)
				results.Add(ValidationResult.Warning(this, "target", "Target is set to None, which will cause this trigger to have no effect."));

			return results;
		}
	}
}
